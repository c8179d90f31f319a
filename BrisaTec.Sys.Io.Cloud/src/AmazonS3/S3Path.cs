using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// Adds nothing to CloudPath; S3 paths are handled by the shared code.
    /// </summary>
    public class S3Path : CloudPath
    {
    }
}
