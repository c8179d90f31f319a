/*
 * Supplies GoogleConfiguration to the Ninject kernel from the Google credential file manager,
 * whose GetConfiguration returns a new, default-constructed GoogleConfiguration on each call
 * without reading the registry.
 */
using BrisaTec.Sys.Io.Cloud.Google;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Google
{
    public class GoogleConfigurationProvider : Provider<GoogleConfiguration>
    {
        private readonly IGoogleCredentialFileManager _credentialFileManager;

        public GoogleConfigurationProvider(IGoogleCredentialFileManager credentialFileManager)
        {
            _credentialFileManager = credentialFileManager;
        }

        protected override GoogleConfiguration CreateInstance(IContext context)
        {
            return _credentialFileManager.GetConfiguration();
        }
    }
}
