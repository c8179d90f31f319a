using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    /// <summary>
    /// The cloud file system built from the read-only credential set.
    /// </summary>
    public interface ICloudFileSystemReadOnly : ICloudFileSystem
    {
    }
}
