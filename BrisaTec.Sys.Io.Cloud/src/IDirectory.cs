using System.IO;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Folder operations shared by every file system, local or cloud.
    /// </summary>
    public interface IDirectory
    {
        /// <summary>
        /// WinDirectory copies the whole tree here and replaces files that already exist under
        /// destPath.
        /// </summary>
        void Download(string sourcePath, string destPath);

        void CreateDirectory(string path);

        void Delete(string path);

        void Delete(string path, bool recursive);

        bool Exists(string path);

        string[] GetDirectories(string path);

        string[] GetDirectories(string path, string searchPattern);

        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);

        string[] GetFiles(string path);

        string[] GetFiles(string path, string searchPattern);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        FileAttributes GetAttributes(string path);

        void SetAttributes(string path, FileAttributes fileAttributes);

        /// <summary>
        /// WinDirectory throws DirectoryNotFoundException for a missing folder; it never returns
        /// null.
        /// </summary>
        FsDirectoryInfo GetInfo(string path);
    }
}
