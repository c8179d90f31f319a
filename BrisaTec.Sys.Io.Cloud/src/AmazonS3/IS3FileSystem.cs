using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// The S3:// file system; Credentials switches its files and folders to another credential.
    /// </summary>
    public interface IS3FileSystem
    {
        ICloudDirectory Directory { get; }

        ICloudFile File { get; }

        ICloudPath Path { get; }

        void Credentials(S3Credential credential, S3Configuration configuration);
    }
}
