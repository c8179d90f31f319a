using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    public class AzureDirectory : CloudStoreDirectory
    {
        /// <summary>
        /// Builds its own store and client, separate from the one AzureFile holds.
        /// </summary>
        public AzureDirectory(AzureCredential credential, AzureConfiguration configuration, ILog log)
            : base(new AzureStore(credential, configuration), log)
        {
        }
    }
}
