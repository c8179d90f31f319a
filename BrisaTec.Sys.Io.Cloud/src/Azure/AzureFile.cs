using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    public class AzureFile : CloudStoreFile
    {
        /// <summary>
        /// Builds its own store, so tuning AzureFile leaves AzureDirectory's settings unchanged.
        /// </summary>
        public AzureFile(AzureCredential credential, AzureConfiguration configuration, ILog log)
            : base(new AzureStore(credential, configuration), log)
        {
        }
    }
}
