/*
 * Builds a CloudFileSystem whose Azure backend gets its credentials in the constructor, while the
 * other backends go to the base unchanged.
 */
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    internal class CloudFileSystemReadOnly : CloudFileSystem, ICloudFileSystemReadOnly
    {
        public CloudFileSystemReadOnly(IS3FileSystem s3FileSystem, IAzureFileSystem azureFileSystem, IGoogleFileSystem googleFileSystem, IWinFileSystem winFileSystem, AzureConfiguration azureConfiguration, AzureCredential azureCredential) : 
            base (s3FileSystem, azureFileSystem , googleFileSystem, winFileSystem)
        {
            
            // A new AzureCredential copies the four fields. SAS mode is on only when AzureSasUri
            // is non-empty: a URI gives UseSas true, and null or "" gives false. The endpoint
            // protocol and suffix come from the passed configuration, and no other configuration
            // fields are copied.
            base.AzureFileSystem.Credentials(new AzureCredential
            {
                AccountKey = azureCredential.AccountKey,
                AccountName = azureCredential.AccountName,
                AzureSasUri = azureCredential.AzureSasUri,
                DefaultContainer = azureCredential.DefaultContainer,
            }, new AzureConfiguration
            {
                UseSas = !string.IsNullOrEmpty(azureCredential.AzureSasUri),
                EndpointProtocol = azureConfiguration.EndpointProtocol,
                EndpointSuffix = azureConfiguration.EndpointSuffix
            });
        }
    }
}
