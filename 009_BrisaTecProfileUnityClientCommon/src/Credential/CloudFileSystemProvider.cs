/*
 * Builds the composite cloud file system that the credential providers hand out.
 * CloudFileSystemProvider resolves ICloudFileSystem through Ninject using Get(true) credentials.
 * Its static BuildPunc is shared with the read-only, read-write and LwCloud providers: from one
 * CloudCredentials bundle it creates a directory, file and path object for each of S3, Azure,
 * Google and local Windows storage, and groups each trio into a per-backend file system. LwCloud
 * exposes one static S3Credential object.
 */
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;
using Ninject;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public class LwCloud
    {
        public static readonly S3Credential AppCredentials = new S3Credential { AccessKey = "YOUR_AWS_ACCESS_KEY", SecretKey = "YOUR_AWS_SECRET_KEY" };
    }

    public class CloudFileSystemProvider : Provider<ICloudFileSystem>
    {
        private readonly ICloudCredentialFileManager _cloudCredentialFileManager;
        private readonly ILog _log;

        public CloudFileSystemProvider(ICloudCredentialFileManager cloudCredentialFileManager, ILog log)
        {
            _cloudCredentialFileManager = cloudCredentialFileManager;
            _log = log;
        }

        protected override ICloudFileSystem CreateInstance(IContext context)
        {
            return Create();
        }

        /// <summary>
        /// Credentials are read on each call, so a new instance reflects whatever the manager
        /// returns at that moment.
        /// </summary>
        public ICloudFileSystem Create()
        {
            CloudCredentials cloudCredentials = _cloudCredentialFileManager.Get(true);
            return BuildPunc(cloudCredentials, _log);
        }

        /// <summary>
        /// cloudCredentials must not be null; its six credential and configuration parts are read
        /// without checks and passed to the backend constructors as they are.
        /// </summary>
        public static CloudFileSystemPunc BuildPunc(CloudCredentials cloudCredentials, ILog log)
        {
            S3Credential s3Credential = cloudCredentials.S3Credential;
            S3Configuration s3Configuration = cloudCredentials.S3Configuration;
            AzureCredential azureCredential = cloudCredentials.AzureCredential;
            AzureConfiguration azureConfiguration = cloudCredentials.AzureConfiguration;
            GoogleCredential googleCredential = cloudCredentials.GoogleCredential;
            GoogleConfiguration googleConfiguration = cloudCredentials.GoogleConfiguration;

            S3Directory s3Directory = new S3Directory(s3Credential, s3Configuration, log);
            S3File s3File = new S3File(s3Credential, s3Configuration, log);
            S3Path s3Path = new S3Path();
            S3FileSystem s3FileSystem = new S3FileSystem(s3Directory, s3File, s3Path);

            AzureDirectory azureDirectory = new AzureDirectory(azureCredential, azureConfiguration, log);
            AzureFile azureFile = new AzureFile(azureCredential, azureConfiguration, log);
            AzurePath azurePath = new AzurePath();
            AzureFileSystem azureFileSystem = new AzureFileSystem(azureDirectory, azureFile, azurePath);

            GoogleDirectory googleDirectory = new GoogleDirectory(googleCredential, googleConfiguration, log);
            GoogleFile googleFile = new GoogleFile(googleCredential, googleConfiguration, log);
            GooglePath googlePath = new GooglePath();
            GoogleFileSystem googleFileSystem = new GoogleFileSystem(googleDirectory, googleFile, googlePath);

            // The local Windows backend takes no credentials or logger.
            WinDirectory winDirectory = new WinDirectory();
            WinFile winFile = new WinFile();
            WinPath winPath = new WinPath();
            WinFileSystem winFileSystem = new WinFileSystem(winDirectory, winFile, winPath);

            // Backends are passed in the order S3, Azure, Google, Windows.
            CloudFileSystemPunc punc = new CloudFileSystemPunc(s3FileSystem, azureFileSystem, googleFileSystem, winFileSystem);

            return punc;
        }
    }
}
