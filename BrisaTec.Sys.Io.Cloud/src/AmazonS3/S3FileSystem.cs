using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.AmazonS3
{
    public class S3FileSystem : IS3FileSystem
    {
        private readonly S3Directory _directory;
        private readonly S3File _file;

        public S3FileSystem(S3Directory directory, S3File file, S3Path path)
        {
            _directory = directory;
            _file = file;
            Path = path;
        }

        public ICloudDirectory Directory => _directory;

        public ICloudFile File => _file;

        public ICloudPath Path { get; }

        /// <summary>
        /// Directory and File get separate stores with separate clients; neither client is made
        /// until its first call, so bad settings surface then, not here.
        /// </summary>
        public void Credentials(S3Credential credential, S3Configuration configuration)
        {
            _directory.Store = new S3Store(credential, configuration);
            _file.Store = new S3Store(credential, configuration);
        }
    }
}
