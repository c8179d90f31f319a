using System.IO;
using System.Text;

namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// File operations shared by every file system, local or cloud.
    /// </summary>
    public interface IFile
    {
        void Copy(string sourceFileName, string destFileName, bool overwrite);

        /// <summary>
        /// Without overwrite given, a local copy already there is replaced (a fresh download).
        /// </summary>
        void Download(string sourceFileName, string destFileName, bool overwrite = true);

        void Upload(string sourceFileName, string destFileName, bool overwrite);

        Stream CreateWriteFileStream(string path);

        Stream OpenReadFileStream(string path);

        bool Exists(string path);

        void Delete(string path);

        FileAttributes GetAttributes(string fileName);

        void SetAttributes(string fileName, FileAttributes fileAttributes);

        FsFileInfo GetInfo(string fileName);

        byte[] ReadAllBytes(string path);

        string ReadAllText(string path);

        string ReadAllText(string path, Encoding encoding);

        void WriteAllBytes(string path, byte[] bytes);

        void WriteAllText(string path, string contents);

        void WriteAllText(string path, string contents, Encoding encoding);
    }
}
