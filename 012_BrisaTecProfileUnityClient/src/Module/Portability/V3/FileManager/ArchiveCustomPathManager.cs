using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    /// <summary>
    /// Keeps an archive's custom folder in "&lt;archive&gt;.custompath" (JSON) beside it.
    /// </summary>
    internal class ArchiveCustomPathManager : IArchiveCustomPathManager
    {
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;

        public ArchiveCustomPathManager(ICloudFileSystemReadWrite archiveFileSystem)
        {
            _archiveFileSystem = archiveFileSystem;
        }

        public string CustomPathFile(string archiveFile)
        {
            // Example: "x\Desktop.7z" gives "x\Desktop.7z.custompath".
            return archiveFile + ".custompath";
        }

        public ArchiveCustomPath LoadForArchive(string archiveFile)
        {
            var file = CustomPathFile(archiveFile);
            // With no file, the archive has no custom folder: null, not an error.
            if (!_archiveFileSystem.File.Exists(file)) return null;
            using (var reader = new System.IO.StreamReader(_archiveFileSystem.File.OpenReadFileStream(file)))
            {
                return JsonConvert.DeserializeObject<ArchiveCustomPath>(reader.ReadToEnd());
            }
        }

        public void SaveForArchive(string archiveFile, ArchiveCustomPath archiveCustomPath)
        {
            // Any earlier file is overwritten. A null value is written as JSON "null", which
            // LoadForArchive reads back as null.
            _archiveFileSystem.File.WriteAllText(CustomPathFile(archiveFile), JsonConvert.SerializeObject(archiveCustomPath));
        }

        public void DeleteForArchive(string archiveFile)
        {
            // A missing file is not an error; nothing is deleted.
            if (_archiveFileSystem.File.Exists(CustomPathFile(archiveFile)))
            {
                _archiveFileSystem.File.Delete(CustomPathFile(archiveFile));
            }
        }
    }
}
