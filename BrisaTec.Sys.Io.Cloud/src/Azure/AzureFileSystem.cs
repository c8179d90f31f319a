using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    public class AzureFileSystem : IAzureFileSystem
    {
        private readonly AzureDirectory _directory;
        private readonly AzureFile _file;

        public AzureFileSystem(AzureDirectory directory, AzureFile file, AzurePath path)
        {
            _directory = directory;
            _file = file;
            Path = path;
        }

        public ICloudDirectory Directory => _directory;

        public ICloudFile File => _file;

        public ICloudPath Path { get; }

        /// <summary>
        /// Fresh stores drop any values set through Tune; concurrency and transfer size restart
        /// from the new configuration.
        /// </summary>
        public void Credentials(AzureCredential credential, AzureConfiguration configuration)
        {
            _directory.Store = new AzureStore(credential, configuration);
            _file.Store = new AzureStore(credential, configuration);
        }
    }
}
