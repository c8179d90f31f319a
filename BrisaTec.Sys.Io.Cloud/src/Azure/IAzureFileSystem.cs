using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// The AZ:// file system; Credentials switches its files and folders to another credential.
    /// </summary>
    public interface IAzureFileSystem
    {
        ICloudDirectory Directory { get; }

        ICloudFile File { get; }

        ICloudPath Path { get; }

        void Credentials(AzureCredential credential, AzureConfiguration configuration);
    }
}
