/*
 * Supplies AzureConfiguration to the Ninject kernel; each CreateInstance call forwards to the
 * Azure credential file manager's GetConfiguration, always passing true, and returns whatever that
 * call builds.
 */
using BrisaTec.Sys.Io.Cloud.Azure;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public class AzureConfigurationProvider : Provider<AzureConfiguration>
    {
        private readonly IAzureCredentialFileManager _azureCredentialFileManager;

        public AzureConfigurationProvider(IAzureCredentialFileManager azureCredentialFileManager)
        {
            _azureCredentialFileManager = azureCredentialFileManager;
        }

        protected override AzureConfiguration CreateInstance(IContext context)
        {
            return _azureCredentialFileManager.GetConfiguration(true);
        }
    }
}
