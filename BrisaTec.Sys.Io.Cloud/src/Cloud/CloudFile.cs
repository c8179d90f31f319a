using System.IO;
using System.Text;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Sends each file call to the file system that the path belongs to. A copy between two
    /// places goes to the store of its cloud end: a download from the source's store, an upload
    /// to the destination's; a copy between two different stores streams from one to the other.
    /// </summary>
    internal class CloudFile : ICloudFile
    {
        private readonly CloudFileSystem _fileSystem;

        public CloudFile(CloudFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            ICloudFile source = _fileSystem.FileOf(sourceFileName);
            ICloudFile dest = _fileSystem.FileOf(destFileName);
            // Same file system, or a cloud-to-local copy: the source's file system handles it. A
            // local-to-local copy also ends here.
            if (source == dest || !CPath.IsCloud(destFileName))
            {
                source.Copy(sourceFileName, destFileName, overwrite);
                return;
            }
            // Local to cloud: the destination's store uploads it.
            if (!CPath.IsCloud(sourceFileName))
            {
                dest.Copy(sourceFileName, destFileName, overwrite);
                return;
            }
            // Cloud to another cloud store: overwrite is checked here because the stream copy
            // below writes without that check.
            if (!overwrite && dest.Exists(destFileName))
            {
                throw new IOException("The file '" + destFileName + "' already exists.");
            }
            // The bytes pass through this process, not through a service-side copy; the nested
            // usings dispose the writer before the reader.
            using (Stream reader = source.OpenReadFileStream(sourceFileName))
            using (Stream writer = dest.CreateWriteFileStream(destFileName))
            {
                reader.CopyTo(writer);
            }
        }

        /// <summary>
        /// Download and Upload are both Copy; the direction is told from the paths alone.
        /// </summary>
        public void Download(string sourceFileName, string destFileName, bool overwrite) => Copy(sourceFileName, destFileName, overwrite);

        public void Upload(string sourceFileName, string destFileName, bool overwrite) => Copy(sourceFileName, destFileName, overwrite);

        public Stream CreateWriteFileStream(string path) => _fileSystem.FileOf(path).CreateWriteFileStream(path);

        public Stream OpenReadFileStream(string path) => _fileSystem.FileOf(path).OpenReadFileStream(path);

        public bool Exists(string path) => _fileSystem.FileOf(path).Exists(path);

        public void Delete(string path) => _fileSystem.FileOf(path).Delete(path);

        public FileAttributes GetAttributes(string fileName) => _fileSystem.FileOf(fileName).GetAttributes(fileName);

        public void SetAttributes(string fileName, FileAttributes fileAttributes) => _fileSystem.FileOf(fileName).SetAttributes(fileName, fileAttributes);

        public FsFileInfo GetInfo(string fileName) => _fileSystem.FileOf(fileName).GetInfo(fileName);

        public byte[] ReadAllBytes(string path) => _fileSystem.FileOf(path).ReadAllBytes(path);

        public string ReadAllText(string path) => _fileSystem.FileOf(path).ReadAllText(path);

        public string ReadAllText(string path, Encoding encoding) => _fileSystem.FileOf(path).ReadAllText(path, encoding);

        public void WriteAllBytes(string path, byte[] bytes) => _fileSystem.FileOf(path).WriteAllBytes(path, bytes);

        public void WriteAllText(string path, string contents) => _fileSystem.FileOf(path).WriteAllText(path, contents);

        public void WriteAllText(string path, string contents, Encoding encoding) => _fileSystem.FileOf(path).WriteAllText(path, contents, encoding);

        /// <summary>
        /// Bench and Tune calls go to the file system of path, so they measure that store.
        /// </summary>
        public void BenchUpload(string path, int runs, string sizes) => _fileSystem.FileOf(path).BenchUpload(path, runs, sizes);

        public void BenchDownload(string path, int runs, string sizes) => _fileSystem.FileOf(path).BenchDownload(path, runs, sizes);

        public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes) => _fileSystem.FileOf(path).TuneDownload(path, runs, fileSize, concurrencies, transferSizes);

        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes) => _fileSystem.FileOf(path).TuneUpload(path, runs, fileSize, concurrencies, transferSizes);
    }
}
