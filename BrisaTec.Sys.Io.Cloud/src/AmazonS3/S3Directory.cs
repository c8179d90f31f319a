using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    public class S3Directory : CloudStoreDirectory
    {
        /// <summary>
        /// Builds its own store and client, separate from the one S3File holds.
        /// </summary>
        public S3Directory(S3Credential credential, S3Configuration configuration, ILog log)
            : base(new S3Store(credential, configuration), log)
        {
        }
    }
}
