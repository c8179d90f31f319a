namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// Where the S3 service is and how long a call may take. An address whose host is an IP
    /// address (an S3-compatible server) is used with path-style bucket addressing.
    /// </summary>
    public class S3Configuration
    {
        public string ServiceUrl { get; set; }

        public int ReadWriteTimeoutMs { get; set; }

        public int TimeoutMs { get; set; }
    }
}
