using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// The GS:// file system.
    /// </summary>
    public interface IGoogleFileSystem
    {
        ICloudDirectory Directory { get; }

        ICloudFile File { get; }

        ICloudPath Path { get; }
    }
}
