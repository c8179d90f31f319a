using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup
{
    /// <summary>
    /// Saves the registry archives of a group: the included keys (less the excluded ones) are
    /// exported in the archive's registry format and packed into the archive file. An export
    /// whose hash is the same as in the last manifest is not rewritten (unless forced).
    /// </summary>
    internal class ArchiveRegistryBackup : IArchiveRegistryBackup
    {
        private readonly ILogManager _logManager;
        private readonly IRegistryFileManager _registryFileManager;
        private readonly ILouCompressionManager _louCompressionManager;
        private readonly IPortabilitySettings _settingsManager;
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;

        public ArchiveRegistryBackup(ILogManager logManager, IRegistryFileManager registryFileManager, ILouCompressionManager louCompressionManager,
            IPortabilitySettings settingsManager, ICloudFileSystemReadWrite archiveFileSystem)
        {
            _logManager = logManager;
            _registryFileManager = registryFileManager;
            _louCompressionManager = louCompressionManager;
            _settingsManager = settingsManager;
            _archiveFileSystem = archiveFileSystem;
        }

        /// <summary>
        /// A null hash means nothing was exported. That archive then gets neither a file nor an
        /// entry in the new manifest.
        /// </summary>
        public void Create(IEnumerable<RegistryArchive> registryArchives, ArchiveManifest archiveArchiveManifest, ArchiveManifest newArchiveManifest)
        {
            foreach (var registryArchive in registryArchives)
            {
                var hash = Export(registryArchive, out var export);
                if (hash == null)
                {
                    _logManager.WriteDebug("no registry items to export, skipping " + registryArchive.File);
                    continue;
                }

                // The rewrite rule matches the folder archives: a different or absent hash, a
                // missing file, or a forced save.
                var unchanged = archiveArchiveManifest?[registryArchive.Path, registryArchive.FileName] == hash
                                && _archiveFileSystem.File.Exists(registryArchive.File)
                                && !registryArchive.ForceSave && !_settingsManager.PortabilityForceBackup;
                if (!unchanged)
                {
                    Write(registryArchive, export);
                }

                // The hash is recorded even when the archive is not rewritten. First assumes the
                // indexer left an entry with this Path and FileName.
                newArchiveManifest[registryArchive.Path, registryArchive.FileName] = hash;
                newArchiveManifest.Data.First(x => x.Path == registryArchive.Path && x.FileName == registryArchive.FileName).Changed = !unchanged;
            }
        }

        /// <summary>
        /// This overload writes whenever there is something to export, with no manifest comparison.
        /// </summary>
        public void Create(RegistryArchive registryArchive)
        {
            if (Export(registryArchive, out var export) != null)
            {
                Write(registryArchive, export);
            }
        }

        private string Export(RegistryArchive registryArchive, out MemoryStream export)
        {
            export = new MemoryStream();
            // The required and included keys, each with its class and machine-class list, form one
            // include list; the three exclude lists are merged the same way.
            var include = registryArchive.KeysRequired.Concat(registryArchive.KeysRequiredClasses).Concat(registryArchive.KeysRequiredMachineClasses)
                .Concat(registryArchive.KeysIncluded).Concat(registryArchive.KeysIncludedClasses).Concat(registryArchive.KeysIncludedMachineClasses).ToList();
            var exclude = registryArchive.KeysExcluded.Concat(registryArchive.KeysExcludedClasses).Concat(registryArchive.KeysExcludedMachineClasses).ToList();
            var ok = _registryFileManager.Export(include, new string[0], new string[0], exclude, new string[0], new string[0], export, registryArchive.RegFormat, out var hash);
            // The stream is rewound so Compress reads the export from its start.
            export.Position = 0;
            // A failed export returns null, which the callers treat as nothing to save.
            return ok ? hash : null;
        }

        private void Write(RegistryArchive registryArchive, MemoryStream export)
        {
            _archiveFileSystem.Directory.CreateDirectory(registryArchive.Path);
            using (var stream = _archiveFileSystem.File.CreateWriteFileStream(registryArchive.File))
            {
                // The archive holds a single entry, named ShortFileName, with the exported
                // registry data.
                _louCompressionManager.Compress(registryArchive.Path, new Dictionary<string, Stream> { { registryArchive.ShortFileName, export } }, stream,
                    _settingsManager.PortabilityCopyBufferSize, _settingsManager.PortabilityBlockSize, registryArchive.ArchiveFormat, registryArchive.CompressionLevel);
            }
            _logManager.WriteInfo("saved " + registryArchive.File);
        }
    }
}
