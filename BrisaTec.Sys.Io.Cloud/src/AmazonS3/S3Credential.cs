namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    /// <summary>
    /// An S3 access key pair; with no keys the store is reached anonymously.
    /// </summary>
    public class S3Credential
    {
        public string AccessKey { get; set; }

        public string SecretKey { get; set; }
    }

    /// <summary>
    /// Stands for "no S3 credential stored": both keys are null.
    /// </summary>
    public class NullS3Credential : S3Credential
    {
    }
}
