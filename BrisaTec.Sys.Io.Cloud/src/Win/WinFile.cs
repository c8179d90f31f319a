using System.IO;
using System.Text;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// Files on local and network paths, through System.IO. Download and Upload are plain copies here.
    /// </summary>
    public class WinFile : IWinFile
    {
        public void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);

        /// <summary>
        /// Download and Upload are plain copies. With overwrite false, an existing destination
        /// throws IOException.
        /// </summary>
        public void Download(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);

        public void Upload(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);

        /// <summary>
        /// File.Create truncates an existing file. The caller owns the returned stream and must
        /// dispose it.
        /// </summary>
        public Stream CreateWriteFileStream(string path) => File.Create(path);

        /// <summary>
        /// The caller owns this stream and must dispose it.
        /// </summary>
        public Stream OpenReadFileStream(string path) => File.OpenRead(path);

        public bool Exists(string path) => File.Exists(path);

        public void Delete(string path) => File.Delete(path);

        public FileAttributes GetAttributes(string fileName) => File.GetAttributes(fileName);

        public void SetAttributes(string fileName, FileAttributes fileAttributes) => File.SetAttributes(fileName, fileAttributes);

        /// <summary>
        /// Throws FileNotFoundException for a missing file (FileInfo.Length does).
        /// </summary>
        public FsFileInfo GetInfo(string fileName)
        {
            FileInfo info = new FileInfo(fileName);
            return new FsFileInfo { FullName = info.FullName, Length = info.Length, LastWriteTimeUtc = info.LastWriteTimeUtc };
        }

        public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        public string ReadAllText(string path) => File.ReadAllText(path);

        public string ReadAllText(string path, Encoding encoding) => File.ReadAllText(path, encoding);

        public void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);

        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

        public void WriteAllText(string path, string contents, Encoding encoding) => File.WriteAllText(path, contents, encoding);

        public void BenchUpload(string path, int runs, string sizes) => Bench.Upload(this, null, path, runs, sizes);

        public void BenchDownload(string path, int runs, string sizes) => Bench.Download(this, null, path, runs, sizes);

        /// <summary>
        /// The callback given to Bench.Tune is empty, so tuning changes nothing in this class. Only
        /// the bool differs from TuneUpload: false here, true there.
        /// </summary>
        public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes) => Bench.Tune(this, null, path, runs, fileSize, concurrencies, transferSizes, false, (c, t) => { });

        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes) => Bench.Tune(this, null, path, runs, fileSize, concurrencies, transferSizes, true, (c, t) => { });
    }
}
