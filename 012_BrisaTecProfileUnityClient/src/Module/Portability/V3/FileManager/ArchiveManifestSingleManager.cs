using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using BrisaTec.Sys.Io.Cloud;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    /// <summary>
    /// The older manifest form: one "manifest.json" in the first archive folder that has one,
    /// and the copies in the user profile (%LOCALAPPDATA%\ProfileUnity\Portability).
    /// </summary>
    internal class ArchiveManifestSingleManager : IArchiveManifestSingleManager
    {
        protected readonly ILogManager _logManager;
        protected readonly ICloudFileSystemReadWrite _archiveFileSystem;

        public ArchiveManifestSingleManager(ILogManager logManager, ICloudFileSystemReadWrite archiveFileSystem)
        {
            _logManager = logManager;
            _archiveFileSystem = archiveFileSystem;
        }

        /// <summary>
        /// This is virtual so the split manager reuses the archive and user-profile paths with its
        /// own "archive.manifest" name.
        /// </summary>
        protected virtual string ManifestFileName => "manifest.json";

        protected string ArchiveManifestFile(string path)
        {
            return _archiveFileSystem.Path.Combine(path, ManifestFileName);
        }

        protected string UserProfileFile(string when)
        {
            // Example: "logon" gives
            // "%LOCALAPPDATA%\ProfileUnity\Portability\logon.manifest.json"; the split form uses
            // "logon.archive.manifest".
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProfileUnity", "Portability", when + "." + ManifestFileName);
        }

        public bool Exists(List<string> paths)
        {
            // Null or empty folders are skipped rather than combined into a path.
            return paths.Any(x => !string.IsNullOrEmpty(x) && _archiveFileSystem.File.Exists(ArchiveManifestFile(x)));
        }

        public virtual ArchiveManifest Load(List<string> paths)
        {
            // Only the first folder that has a manifest is read; the others are ignored. The
            // result is null when no folder has one.
            var path = paths.FirstOrDefault(x => !string.IsNullOrEmpty(x) && _archiveFileSystem.File.Exists(ArchiveManifestFile(x)));
            return path == null ? null : Read(_archiveFileSystem, ArchiveManifestFile(path));
        }

        public bool ExistsInUserProfileLogon() { return File.Exists(UserProfileFile("logon")); }

        public ArchiveManifest LoadFromUserProfileLogon() { return ReadLocal(UserProfileFile("logon")); }

        public bool ExistsInUserProfileLogoff() { return File.Exists(UserProfileFile("logoff")); }

        public ArchiveManifest LoadFromUserProfileLogoff() { return ReadLocal(UserProfileFile("logoff")); }

        protected ArchiveManifest Read(ICloudFileSystemReadWrite fileSystem, string file)
        {
            // A missing file reads as null, not an error.
            if (!fileSystem.File.Exists(file)) return null;
            using (var reader = new StreamReader(fileSystem.File.OpenReadFileStream(file)))
            {
                return JsonConvert.DeserializeObject<ArchiveManifest>(reader.ReadToEnd());
            }
        }

        private static ArchiveManifest ReadLocal(string file)
        {
            // The user-profile copies are read from the local disk, not through the archive file
            // system.
            return File.Exists(file) ? JsonConvert.DeserializeObject<ArchiveManifest>(File.ReadAllText(file)) : null;
        }
    }
}
