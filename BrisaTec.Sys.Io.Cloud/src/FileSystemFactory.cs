using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Builds the joined file system for callers without an IoC container; nothing is logged.
    /// </summary>
    public static class FileSystemFactory
    {
        public static ICloudFileSystem Cloud(S3Credential s3Credential, S3Configuration s3Configuration, AzureCredential azureCredential, AzureConfiguration azureConfiguration, GoogleCredential googleCredential, GoogleConfiguration googleConfiguration)
        {
            // For Google, the directory and the file each make their own GoogleStore and so their
            // own client. The null logs skip every Log?.Debug call.
            return new CloudFileSystem(
                new S3FileSystem(new S3Directory(s3Credential, s3Configuration, null), new S3File(s3Credential, s3Configuration, null), new S3Path()),
                new AzureFileSystem(new AzureDirectory(azureCredential, azureConfiguration, null), new AzureFile(azureCredential, azureConfiguration, null), new AzurePath()),
                new GoogleFileSystem(new GoogleDirectory(googleCredential, googleConfiguration, null), new GoogleFile(googleCredential, googleConfiguration, null), new GooglePath()),
                new WinFileSystem(new WinDirectory(), new WinFile(), new WinPath()));
        }
    }
}
