using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Joins the four file systems: S3://, AZ:// and GS:// paths go to their store, every other
    /// path to the Windows file system.
    /// </summary>
    public class CloudFileSystem : ICloudFileSystem
    {
        public CloudFileSystem(IS3FileSystem s3FileSystem, IAzureFileSystem azureFileSystem, IGoogleFileSystem googleFileSystem, IWinFileSystem winFileSystem)
        {
            S3FileSystem = s3FileSystem;
            AzureFileSystem = azureFileSystem;
            GoogleFileSystem = googleFileSystem;
            WinFileSystem = winFileSystem;
            // Directory and File route through this instance, so they follow whichever file
            // systems were passed in.
            Directory = new CloudDirectory(this);
            File = new CloudFile(this);
            // A plain CloudPath, not one of the per-store path objects.
            Path = new CloudPath();
        }

        public ICloudDirectory Directory { get; }

        public ICloudFile File { get; }

        public ICloudPath Path { get; }

        public IS3FileSystem S3FileSystem { get; }

        public IAzureFileSystem AzureFileSystem { get; }

        public IGoogleFileSystem GoogleFileSystem { get; }

        public IWinFileSystem WinFileSystem { get; }

        internal ICloudFile FileOf(string path)
        {
            // Checked in the order S3, Azure, Google; anything else, including null, goes to the
            // Windows file system.
            return CPath.IsS3(path) ? S3FileSystem.File
                : CPath.IsAzure(path) ? AzureFileSystem.File
                : CPath.IsGoogle(path) ? GoogleFileSystem.File
                : (ICloudFile)WinFileSystem.File;
        }

        internal ICloudDirectory DirectoryOf(string path)
        {
            return CPath.IsS3(path) ? S3FileSystem.Directory
                : CPath.IsAzure(path) ? AzureFileSystem.Directory
                : CPath.IsGoogle(path) ? GoogleFileSystem.Directory
                : (ICloudDirectory)WinFileSystem.Directory;
        }
    }
}
