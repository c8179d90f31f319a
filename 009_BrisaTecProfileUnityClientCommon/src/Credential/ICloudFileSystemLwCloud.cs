using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    /// <summary>
    /// The cloud file system built from the application's own S3 credential.
    /// </summary>
    public interface ICloudFileSystemLwCloud : ICloudFileSystem
    {
    }
}
