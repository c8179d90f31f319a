using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore
{
    /// <summary>
    /// Restores registry archives: unpacks each archive and imports its registry file. An
    /// archive whose hash in the user profile's manifest is the one in the archive's manifest
    /// was restored already and is skipped (unless forced).
    /// </summary>
    internal class ArchiveRegistryRestore : IArchiveRegistryRestore
    {
        private readonly ILogManager _logManager;
        private readonly IRegistryFileManager _registryFileManager;
        private readonly ILouCompressionManager _louCompressionManager;
        private readonly IPortabilitySettings _settingsManager;
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;

        public ArchiveRegistryRestore(ILogManager logManager, IRegistryFileManager registryFileManager, ILouCompressionManager louCompressionManager,
            IPortabilitySettings settingsManager, ICloudFileSystemReadWrite archiveFileSystem)
        {
            _logManager = logManager;
            _registryFileManager = registryFileManager;
            _louCompressionManager = louCompressionManager;
            _settingsManager = settingsManager;
            _archiveFileSystem = archiveFileSystem;
        }

        public void Restore(IEnumerable<RegistryArchive> registryArchives, ArchiveManifest userProfileArchiveManifest, ArchiveManifest archiveArchiveManifest)
        {
            foreach (var registryArchive in registryArchives)
            {
                // A missing archive is not an error; the rest of the archives still run. An
                // exception from one archive, though, ends the loop for all that follow.
                if (!_archiveFileSystem.File.Exists(registryArchive.File))
                {
                    _logManager.WriteInfo($"registry archive {registryArchive.FileName} not found, skipping");
                    continue;
                }

                // Skip only when the profile has a hash and it equals the archive manifest's. A
                // null manifest on either side or a missing profile entry means restore. A profile
                // hash with no archive hash compares unequal, so the archive is restored.
                var userProfileHash = userProfileArchiveManifest?[registryArchive.Path, registryArchive.FileName];
                if (userProfileHash != null && userProfileHash == archiveArchiveManifest?[registryArchive.Path, registryArchive.FileName]
                    && !registryArchive.ForceRestore && !_settingsManager.PortabilityForceRestore)
                {
                    _logManager.WriteInfo("skipping, hashes are the same: " + registryArchive.File);
                    continue;
                }

                Restore(registryArchive);
            }
        }

        public void Restore(RegistryArchive registryArchive)
        {
            // A fresh folder under the temp path for each call, so two restores never mix their
            // extracted files.
            var staging = Path.Combine(Path.GetTempPath(), "prou-reg-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                using (var stream = _archiveFileSystem.File.OpenReadFileStream(registryArchive.File))
                {
                    _louCompressionManager.ExtractViaStream(stream, staging, _settingsManager.PortabilityCopyBufferSize);
                }

                // Every extracted file is imported, in any subfolder, in the order GetFiles
                // returns them.
                foreach (var file in Directory.GetFiles(staging, "*", SearchOption.AllDirectories))
                {
                    _logManager.WriteDebug("importing " + file);
                    _registryFileManager.Import(file);
                }
                _logManager.WriteInfo("restored " + registryArchive.File);
            }
            finally
            {
                // Runs even when extraction or import throws. The exception still goes on to the
                // caller. The Exists check covers extraction failing before the folder was made.
                if (Directory.Exists(staging)) Directory.Delete(staging, true);
            }
        }
    }
}
