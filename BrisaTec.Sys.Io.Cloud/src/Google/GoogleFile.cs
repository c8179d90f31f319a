using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// File calls on Google Cloud Storage, through GoogleStore.
    /// </summary>
    public class GoogleFile : CloudStoreFile
    {
        public GoogleFile(GoogleCredential credential, GoogleConfiguration configuration, ILog log)
            : base(new GoogleStore(credential), log)
        {
        }
    }
}
