namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Path handling over local and cloud paths.
    /// </summary>
    public interface ICloudPath : IPath
    {
        bool IsCloud(string path);

        bool IsS3(string path);

        bool IsAzure(string path);

        bool IsGoogle(string path);

        FileSystemCategory Category(string path);

        void Parse(string path, out string protocol, out string bucket, out string key);
    }
}
