using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    /// <summary>
    /// The manifest as written: one "archive.manifest" file (JSON) in each archive folder with
    /// that folder's entries, and whole copies in the user profile after logon and logoff.
    /// </summary>
    internal class ArchiveManifestSplitManager : ArchiveManifestSingleManager, IArchiveManifestSplitManager
    {
        public ArchiveManifestSplitManager(ILogManager logManager, ICloudFileSystemReadWrite archiveFileSystem)
            : base(logManager, archiveFileSystem)
        {
        }

        protected override string ManifestFileName => "archive.manifest";

        public override ArchiveManifest Load(List<string> paths)
        {
            ArchiveManifest result = null;
            // Distinct keeps a folder listed twice from adding its entries twice; the comparison
            // is case-sensitive. The result is null only when no folder has a manifest.
            foreach (var path in paths.Distinct())
            {
                var part = Read(_archiveFileSystem, ArchiveManifestFile(path));
                if (part == null) continue;
                result = result ?? new ArchiveManifest();
                result.Data.AddRange(part.Data);
                result.OtherFilesCreated.AddRange(part.OtherFilesCreated);
            }
            return result;
        }

        public void Save(ArchiveManifest archiveManifest)
        {
            // Each folder gets a file with only its own entries. A folder with no entries gets no
            // file, and any older file there is left as it was.
            foreach (var folder in archiveManifest.Data.GroupBy(x => x.Path))
            {
                var part = new ArchiveManifest();
                part.Data.AddRange(folder);
                // Other files go to the part of the folder they lie in, compared ignoring case;
                // files in a folder with no entries appear in no part.
                part.OtherFilesCreated.AddRange(archiveManifest.OtherFilesCreated.Where(x => string.Equals(Path.GetDirectoryName(x), folder.Key, System.StringComparison.OrdinalIgnoreCase)));
                _archiveFileSystem.File.WriteAllText(ArchiveManifestFile(folder.Key), JsonConvert.SerializeObject(part, Formatting.Indented));
                _logManager.WriteDebug("saved manifest " + ArchiveManifestFile(folder.Key));
            }
        }

        public void SaveToUserProfileLogon(ArchiveManifest archiveManifest)
        {
            SaveToUserProfile(archiveManifest, UserProfileFile("logon"));
        }

        public void SaveToUserProfileLogff(ArchiveManifest archiveManifest)
        {
            SaveToUserProfile(archiveManifest, UserProfileFile("logoff"));
        }

        private void SaveToUserProfile(ArchiveManifest archiveManifest, string file)
        {
            if (archiveManifest == null)
            {
                // A null manifest removes the saved copy, so an older one is not loaded later.
                if (File.Exists(file)) File.Delete(file);
                return;
            }

            // The Portability folder is created first, since WriteAllText does not create missing
            // folders.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(archiveManifest, Formatting.Indented));
        }
    }
}
