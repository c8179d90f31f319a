using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model
{
    /// <summary>
    /// One archive of a user folder: which files (patterns relative to FolderPath) go in, where
    /// the archive file lives, and how it is compressed.
    /// </summary>
    public class FolderArchive
    {
        public FolderArchive(FilesystemFolderType folder, string folderName, string folderPath,
            IList<string> includePatterns, IList<string> excludePatterns, IList<string> deletePatterns,
            string path, string file, string fileName, CompressionLevel compressionLevel, ArchiveFormat archiveFormat,
            bool useVss, bool forceSave, bool forceRestore, SearchOption searchOption)
        {
            Folder = folder;
            FolderName = folderName;
            FolderPath = folderPath;
            IncludePatterns = includePatterns;
            ExcludePatterns = excludePatterns;
            DeletePatterns = deletePatterns;
            Path = path;
            File = file;
            FileName = fileName;
            CompressionLevel = compressionLevel;
            ArchiveFormat = archiveFormat;
            UseVss = useVss;
            ForceSave = forceSave;
            ForceRestore = forceRestore;
            SearchOption = searchOption;
        }

        public FilesystemFolderType Folder { get; private set; }
        public string FolderName { get; private set; }
        public string FolderPath { get; private set; }
        public IList<string> IncludePatterns { get; private set; }
        public IList<string> ExcludePatterns { get; private set; }
        public IList<string> DeletePatterns { get; private set; }

        /// <summary>
        /// The folder the archive file is in.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// The archive file, full path.
        /// </summary>
        public string File { get; private set; }

        public string FileName { get; private set; }
        public CompressionLevel CompressionLevel { get; private set; }
        public ArchiveFormat ArchiveFormat { get; private set; }
        public bool UseVss { get; private set; }
        public bool ForceSave { get; private set; }
        public bool ForceRestore { get; private set; }
        public SearchOption SearchOption { get; private set; }

        /// <summary>
        /// Points the archive at another file of the same folder (an alternative or older copy).
        /// </summary>
        public void ChangeFile(string file)
        {
            File = file;
            FileName = System.IO.Path.GetFileName(file);
        }
    }
}
