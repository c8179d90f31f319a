using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// The local (Windows path) file system.
    /// </summary>
    public interface IWinFileSystem
    {
        IWinDirectory Directory { get; }

        IWinFile File { get; }

        IWinPath Path { get; }
    }

    /// <summary>
    /// These are marker interfaces: the local file system takes the cloud contracts as they are and
    /// adds no members.
    /// </summary>
    public interface IWinDirectory : ICloudDirectory
    {
    }

    public interface IWinFile : ICloudFile
    {
    }

    public interface IWinPath : ICloudPath
    {
    }
}
