using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    /// <summary>
    /// The cloud file system built from the read-write credential set.
    /// </summary>
    public interface ICloudFileSystemReadWrite : ICloudFileSystem
    {
    }
}
