using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// The Google part of the joined file system. Its three parts are fixed at construction.
    /// </summary>
    public class GoogleFileSystem : IGoogleFileSystem
    {
        public GoogleFileSystem(GoogleDirectory directory, GoogleFile file, GooglePath path)
        {
            Directory = directory;
            File = file;
            Path = path;
        }

        public ICloudDirectory Directory { get; }

        public ICloudFile File { get; }

        public ICloudPath Path { get; }
    }
}
