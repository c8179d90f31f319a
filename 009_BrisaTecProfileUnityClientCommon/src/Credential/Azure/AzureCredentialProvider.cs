/*
 * Ninject provider that resolves AzureCredential from the manager's primary credential, which the
 * manager caches until ClearCache.
 */
using BrisaTec.Sys.Io.Cloud.Azure;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public class AzureCredentialProvider : Provider<AzureCredential>
    {
        private readonly IAzureCredentialFileManager _credentialFileManager;

        public AzureCredentialProvider(IAzureCredentialFileManager credentialFileManager)
        {
            _credentialFileManager = credentialFileManager;
        }

        protected override AzureCredential CreateInstance(IContext context)
        {
            return _credentialFileManager.GetCredential(true);
        }
    }
}
