/*
 * Sets up a CloudFileSystem whose S3 backend is given LwCloud.AppCredentials when the object is
 * constructed. The Azure, Google and Windows backends are passed to the base as received. The S3
 * service URL and both timeouts come from IS3Settings, and each one falls back to its
 * S3CredentialFileManager default when the setting is null or empty.
 */
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;
using BrisaTec.Sys.Io.Cloud.Cloud;
using System;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    internal class CloudFileSystemLwCloud : CloudFileSystem, ICloudFileSystemLwCloud
    {
        public CloudFileSystemLwCloud(IS3FileSystem s3FileSystem, IAzureFileSystem azureFileSystem, IGoogleFileSystem googleFileSystem, IWinFileSystem winFileSystem, IS3Settings settingsManager) : 
            base (s3FileSystem, azureFileSystem , googleFileSystem, winFileSystem)
        {

            // The timeout settings are strings parsed with Convert.ToInt32. For example, "30000"
            // becomes 30000, but a non-numeric value throws FormatException and the object is not
            // constructed.
            base.S3FileSystem.Credentials(LwCloud.AppCredentials, new S3Configuration
            {
                ServiceUrl = !string.IsNullOrEmpty(settingsManager.S3ServiceUrl) ? settingsManager.S3ServiceUrl : S3CredentialFileManager.DefaultServiceUrl,
                ReadWriteTimeoutMs = !string.IsNullOrEmpty(settingsManager.S3ReadWriteTimeoutMs)
                    ? Convert.ToInt32(settingsManager.S3ReadWriteTimeoutMs)
                    : S3CredentialFileManager.DefaultReadWriteTimeoutMs,
                TimeoutMs = !string.IsNullOrEmpty(settingsManager.S3TimeoutMs)
                    ? Convert.ToInt32(settingsManager.S3TimeoutMs)
                    : S3CredentialFileManager.DefaultTimeoutMs
            });
        }
    }
}
