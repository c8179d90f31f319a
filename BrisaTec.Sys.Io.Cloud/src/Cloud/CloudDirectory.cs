using System.Collections.Generic;
using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Sends each folder call to the file system that the path belongs to.
    /// </summary>
    internal class CloudDirectory : ICloudDirectory
    {
        private readonly CloudFileSystem _fileSystem;

        /// <summary>
        /// Routing happens on every call, so stores swapped through Credentials take effect on the
        /// next call.
        /// </summary>
        public CloudDirectory(CloudFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Routed by the source path only, so a cloud source with a local destination goes to that
        /// cloud store.
        /// </summary>
        public void Download(string sourcePath, string destPath) => _fileSystem.DirectoryOf(sourcePath).Download(sourcePath, destPath);

        /// <summary>
        /// Paths that are not S3, AZ or GS, including UNC paths, go to the Windows file system.
        /// </summary>
        public void CreateDirectory(string path) => _fileSystem.DirectoryOf(path).CreateDirectory(path);

        public void Delete(string path) => _fileSystem.DirectoryOf(path).Delete(path);

        public void Delete(string path, bool recursive) => _fileSystem.DirectoryOf(path).Delete(path, recursive);

        public bool Exists(string path) => _fileSystem.DirectoryOf(path).Exists(path);

        public string[] GetDirectories(string path) => _fileSystem.DirectoryOf(path).GetDirectories(path);

        public string[] GetDirectories(string path, string searchPattern) => _fileSystem.DirectoryOf(path).GetDirectories(path, searchPattern);

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption) => _fileSystem.DirectoryOf(path).GetDirectories(path, searchPattern, searchOption);

        public string[] GetFiles(string path) => _fileSystem.DirectoryOf(path).GetFiles(path);

        public string[] GetFiles(string path, string searchPattern) => _fileSystem.DirectoryOf(path).GetFiles(path, searchPattern);

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => _fileSystem.DirectoryOf(path).GetFiles(path, searchPattern, searchOption);

        public FileAttributes GetAttributes(string path) => _fileSystem.DirectoryOf(path).GetAttributes(path);

        public void SetAttributes(string path, FileAttributes fileAttributes) => _fileSystem.DirectoryOf(path).SetAttributes(path, fileAttributes);

        public FsDirectoryInfo GetInfo(string path) => _fileSystem.DirectoryOf(path).GetInfo(path);

        public string GetRegion(string path) => _fileSystem.DirectoryOf(path).GetRegion(path);

        public List<string> GetBuckets(string path) => _fileSystem.DirectoryOf(path).GetBuckets(path);
    }
}
