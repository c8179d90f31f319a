/*
 * Builds a CloudFileSystem whose Azure backend gets account credentials in the constructor, while
 * the other three backends go to the base as given.
 */
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    internal class CloudFileSystemReadWrite : CloudFileSystem, ICloudFileSystemReadWrite
    {
        public CloudFileSystemReadWrite(IS3FileSystem s3FileSystem, IAzureFileSystem azureFileSystem, IGoogleFileSystem googleFileSystem, IWinFileSystem winFileSystem, AzureConfiguration azureConfiguration, AzureCredential azureCredential) : 
            base (s3FileSystem, azureFileSystem , googleFileSystem, winFileSystem)
        {

            // UseSas is always false here, unlike in CloudFileSystemReadOnly. A supplied
            // AzureSasUri is still copied into the credential, but SAS mode is not turned on. Only
            // the protocol and suffix are taken from azureConfiguration.
            base.AzureFileSystem.Credentials(new AzureCredential
            {
                AccountKey = azureCredential.AccountKey,
                AccountName = azureCredential.AccountName,
                AzureSasUri = azureCredential.AzureSasUri,
                DefaultContainer = azureCredential.DefaultContainer,
            }, new AzureConfiguration
            {
                UseSas = false,
                EndpointProtocol = azureConfiguration.EndpointProtocol,
                EndpointSuffix = azureConfiguration.EndpointSuffix
            });
        }
    }
}
