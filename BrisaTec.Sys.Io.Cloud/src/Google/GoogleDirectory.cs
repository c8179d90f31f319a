using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// Folder calls on Google Cloud Storage, through GoogleStore.
    /// </summary>
    public class GoogleDirectory : CloudStoreDirectory
    {
        public GoogleDirectory(GoogleCredential credential, GoogleConfiguration configuration, ILog log)
            : base(new GoogleStore(credential), log)
        {
        }
    }
}
