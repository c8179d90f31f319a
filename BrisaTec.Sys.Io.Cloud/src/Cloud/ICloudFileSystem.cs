using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// One file system over Windows paths and the S3, Azure and Google stores, each path going to
    /// the store its protocol names.
    /// </summary>
    public interface ICloudFileSystem
    {
        ICloudDirectory Directory { get; }

        ICloudFile File { get; }

        ICloudPath Path { get; }

        IS3FileSystem S3FileSystem { get; }

        IAzureFileSystem AzureFileSystem { get; }

        IGoogleFileSystem GoogleFileSystem { get; }

        IWinFileSystem WinFileSystem { get; }
    }
}
