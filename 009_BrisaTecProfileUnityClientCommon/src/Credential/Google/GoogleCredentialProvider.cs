/*
 * Supplies GoogleCredential to the Ninject kernel by calling the manager's GetCredential, which
 * keeps returning the cached credential, possibly with a null CredentialsJson, until its cache is
 * invalidated.
 */
using BrisaTec.Sys.Io.Cloud.Google;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Google
{
    public class GoogleCredentialProvider : Provider<GoogleCredential>
    {
        private readonly IGoogleCredentialFileManager _credentialFileManager;

        public GoogleCredentialProvider(IGoogleCredentialFileManager credentialFileManager)
        {
            _credentialFileManager = credentialFileManager;
        }

        protected override GoogleCredential CreateInstance(IContext context)
        {
            return _credentialFileManager.GetCredential();
        }
    }
}
