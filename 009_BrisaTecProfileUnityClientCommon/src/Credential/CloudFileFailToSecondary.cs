/*
 * Presents one ICloudFile over two cloud file systems, in the same way as the directory wrapper.
 * Every member pairs a primary and a secondary lambda that call File with identical captured
 * arguments, and passes them, keyed on a single path, to the inherited TryPrimaryFailToSecondary.
 * The class adds no state beyond the two file systems and does no argument checks, so paths reach
 * the helper and the underlying File implementations as given. Results such as streams, byte
 * arrays and text are whatever the helper returns. CloudFileSystemFailToSecondary builds one
 * instance and returns it from its File property.
 */
using System.IO;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    internal class CloudFileFailToSecondary : FailToSecondaryBase, ICloudFile
    {
        private readonly ICloudFileSystem _cloudFileSystemPrimary;
        private readonly ICloudFileSystem _cloudFileSystemSecondary;

        /// <summary>
        /// As in the directory wrapper, the base is given the secondary file system and the log
        /// manager, while the primary lives only in this class.
        /// </summary>
        public CloudFileFailToSecondary(ICloudFileSystem cloudFileSystemPrimary, ICloudFileSystem cloudFileSystemSecondary, ILogManager logManager)
            : base(cloudFileSystemSecondary, logManager)
        {
            _cloudFileSystemPrimary = cloudFileSystemPrimary;
            _cloudFileSystemSecondary = cloudFileSystemSecondary;
        }

        /// <summary>
        /// Only sourceFileName keys the helper. destFileName and overwrite go to both lambdas, so a
        /// secondary copy is asked for exactly the same source, target and overwrite rule.
        /// </summary>
        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            TryPrimaryFailToSecondary(sourceFileName,
                () => _cloudFileSystemPrimary.File.Copy(sourceFileName, destFileName, overwrite),
                () => _cloudFileSystemSecondary.File.Copy(sourceFileName, destFileName, overwrite)
            );
        }

        /// <summary>
        /// The helper again sees only the source name; the destination and overwrite flag are
        /// identical for both attempts.
        /// </summary>
        public void Download(string sourceFileName, string destFileName, bool overwrite)
        {
            TryPrimaryFailToSecondary(sourceFileName,
                () => _cloudFileSystemPrimary.File.Download(sourceFileName, destFileName, overwrite),
                () => _cloudFileSystemSecondary.File.Download(sourceFileName, destFileName, overwrite)
            );
        }

        /// <summary>
        /// For Upload, the helper is keyed on sourceFileName, not on the upload target
        /// destFileName.
        /// </summary>
        public void Upload(string sourceFileName, string destFileName, bool overwrite)
        {
            TryPrimaryFailToSecondary(sourceFileName,
                () => _cloudFileSystemPrimary.File.Upload(sourceFileName, destFileName, overwrite),
                () => _cloudFileSystemSecondary.File.Upload(sourceFileName, destFileName, overwrite)
            );
        }

        /// <summary>
        /// The stream is returned as produced by the underlying file system; this wrapper neither
        /// wraps nor disposes it.
        /// </summary>
        public Stream CreateWriteFileStream(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.CreateWriteFileStream(path),
                () => _cloudFileSystemSecondary.File.CreateWriteFileStream(path)
            );
        }

        public Stream OpenReadFileStream(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.OpenReadFileStream(path),
                () => _cloudFileSystemSecondary.File.OpenReadFileStream(path)
            );
        }

        public bool Exists(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.Exists(path),
                () => _cloudFileSystemSecondary.File.Exists(path)
            );
        }

        public void Delete(string path)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.Delete(path),
                () => _cloudFileSystemSecondary.File.Delete(path)
            );
        }

        public FileAttributes GetAttributes(string fileName)
        {
            return TryPrimaryFailToSecondary(fileName,
                () => _cloudFileSystemPrimary.File.GetAttributes(fileName),
                () => _cloudFileSystemSecondary.File.GetAttributes(fileName)
            );
        }

        public void SetAttributes(string fileName, FileAttributes fileAttributes)
        {
            TryPrimaryFailToSecondary(fileName,
                () => _cloudFileSystemPrimary.File.SetAttributes(fileName, fileAttributes),
                () => _cloudFileSystemSecondary.File.SetAttributes(fileName, fileAttributes)
            );
        }

        public FsFileInfo GetInfo(string fileName)
        {
            return TryPrimaryFailToSecondary(fileName,
                () => _cloudFileSystemPrimary.File.GetInfo(fileName),
                () => _cloudFileSystemSecondary.File.GetInfo(fileName)
            );
        }

        /// <summary>
        /// ReadAllBytes and both ReadAllText overloads return the data of one underlying file
        /// system. The encoding overload passes the same Encoding instance to each side.
        /// </summary>
        public byte[] ReadAllBytes(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.ReadAllBytes(path),
                () => _cloudFileSystemSecondary.File.ReadAllBytes(path)
            );
        }

        public string ReadAllText(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.ReadAllText(path),
                () => _cloudFileSystemSecondary.File.ReadAllText(path)
            );
        }

        public string ReadAllText(string path, System.Text.Encoding encoding)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.ReadAllText(path, encoding),
                () => _cloudFileSystemSecondary.File.ReadAllText(path, encoding)
            );
        }

        /// <summary>
        /// Both lambdas capture the same byte array, so a secondary write receives the array the
        /// primary one was given.
        /// </summary>
        public void WriteAllBytes(string path, byte[] bytes)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.WriteAllBytes(path, bytes),
                () => _cloudFileSystemSecondary.File.WriteAllBytes(path, bytes)
            );
        }

        public void WriteAllText(string path, string contents)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.WriteAllText(path, contents),
                () => _cloudFileSystemSecondary.File.WriteAllText(path, contents)
            );
        }

        public void WriteAllText(string path, string contents, System.Text.Encoding encoding)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.WriteAllText(path, contents, encoding),
                () => _cloudFileSystemSecondary.File.WriteAllText(path, contents, encoding)
            );
        }

        /// <summary>
        /// The benchmark and tuning members forward their numeric and string settings untouched;
        /// this class does not parse or check runs, sizes, concurrencies or transferSizes.
        /// </summary>
        public void BenchUpload(string path, int runs, string sizes)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.BenchUpload(path, runs, sizes),
                () => _cloudFileSystemSecondary.File.BenchUpload(path, runs, sizes)
            );
        }

        public void BenchDownload(string path, int runs, string sizes)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.BenchDownload(path, runs, sizes),
                () => _cloudFileSystemSecondary.File.BenchDownload(path, runs, sizes)
            );
        }

        /// <summary>
        /// fileSize, concurrencies and transferSizes are identical for both attempts, so a
        /// secondary run measures with the same settings.
        /// </summary>
        public void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.TuneDownload(path, runs, fileSize, concurrencies, transferSizes),
                () => _cloudFileSystemSecondary.File.TuneDownload(path, runs, fileSize, concurrencies, transferSizes)
            );
        }

        public void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.File.TuneUpload(path, runs, fileSize, concurrencies, transferSizes),
                () => _cloudFileSystemSecondary.File.TuneUpload(path, runs, fileSize, concurrencies, transferSizes)
            );
        }
    }
}
