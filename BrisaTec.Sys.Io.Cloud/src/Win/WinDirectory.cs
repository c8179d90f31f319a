using System.Collections.Generic;
using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Win
{
    /// <summary>
    /// Folders on local and network paths, through System.IO. A local path has no region and no buckets.
    /// </summary>
    public class WinDirectory : IWinDirectory
    {
        /// <summary>
        /// Copies the folder tree to destPath.
        /// </summary>
        public void Download(string sourcePath, string destPath)
        {
            // The target is created first so that the copies below have somewhere to go. If it
            // already exists this does nothing, and files in it that are not in the source stay.
            Directory.CreateDirectory(destPath);
            foreach (string file in Directory.GetFiles(sourcePath))
            {
                // Overwrite is true, so repeating a download replaces earlier copies instead of
                // throwing IOException.
                File.Copy(file, Path.Combine(destPath, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(sourcePath))
            {
                // Each subfolder recurses with its own name under destPath, so the tree keeps its
                // shape.
                Download(folder, Path.Combine(destPath, Path.GetFileName(folder)));
            }
        }

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void Delete(string path) => Directory.Delete(path);

        public void Delete(string path, bool recursive) => Directory.Delete(path, recursive);

        public bool Exists(string path) => Directory.Exists(path);

        public string[] GetDirectories(string path) => Directory.GetDirectories(path);

        public string[] GetDirectories(string path, string searchPattern) => Directory.GetDirectories(path, searchPattern);

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption) => Directory.GetDirectories(path, searchPattern, searchOption);

        public string[] GetFiles(string path) => Directory.GetFiles(path);

        public string[] GetFiles(string path, string searchPattern) => Directory.GetFiles(path, searchPattern);

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => Directory.GetFiles(path, searchPattern, searchOption);

        /// <summary>
        /// File.GetAttributes also serves folders; the result then includes
        /// FileAttributes.Directory.
        /// </summary>
        public FileAttributes GetAttributes(string path) => File.GetAttributes(path);

        public void SetAttributes(string path, FileAttributes fileAttributes) => File.SetAttributes(path, fileAttributes);

        public FsDirectoryInfo GetInfo(string path)
        {
            DirectoryInfo info = new DirectoryInfo(path);
            // A DirectoryInfo for a missing path does not throw, so the check is explicit and uses
            // the System.IO wording.
            if (!info.Exists)
            {
                throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'.");
            }
            return new FsDirectoryInfo { FullName = info.FullName, CreationTimeUtc = info.CreationTimeUtc };
        }

        /// <summary>
        /// A local path has no region, so this always returns null.
        /// </summary>
        public string GetRegion(string path) => null;

        /// <summary>
        /// A fresh empty list on every call, never null.
        /// </summary>
        public List<string> GetBuckets(string path) => new List<string>();
    }
}
