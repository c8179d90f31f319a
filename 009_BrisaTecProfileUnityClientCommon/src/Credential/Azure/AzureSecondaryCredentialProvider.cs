/*
 * Ninject provider for the secondary Azure credential. It reads that credential uncached with
 * primary set to false, then copies its fields into a new AzureSecondaryCredential.
 */
using BrisaTec.Sys.Io.Cloud.Azure;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public class AzureSecondaryCredentialProvider : Provider<AzureSecondaryCredential>
    {
        private readonly IAzureCredentialFileManager _credentialFileManager;

        public AzureSecondaryCredentialProvider(IAzureCredentialFileManager credentialFileManager)
        {
            _credentialFileManager = credentialFileManager;
        }

        protected override AzureSecondaryCredential CreateInstance(IContext context)
        {
            AzureCredential cred = _credentialFileManager.GetCredential(false);
            
            // Copying is needed because the manager returns a base AzureCredential instance, which
            // cannot be cast to the subclass. The ?. guards give an all-null credential if null is
            // returned.
            return new AzureSecondaryCredential
            {
                AccountName = cred?.AccountName,
                AccountKey = cred?.AccountKey,
                AzureSasUri = cred?.AzureSasUri,
                DefaultContainer = cred?.DefaultContainer
            };
        }
    }
}
