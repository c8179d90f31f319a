/*
 * Decides whether an archive group should be backed up and, if so, hands its folder and registry
 * parts to the folder and registry backup services, which both receive the same pair of manifests.
 * Create returns false and does nothing in three cases: the group's action lacks the save flag,
 * neither rule type applies, or save-once is set and a manifest already exists at the group's
 * path. Otherwise it runs the two backups on the thread pool or one after the other, depending on
 * a settings flag, and returns true.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup
{
    internal class ArchiveBackup : IArchiveBackup
    {
        private readonly IArchiveManifestManager _archiveManifestManager;
        private readonly IArchiveFolderBackup _folderBackup;
        private readonly ILogManager _logManager;
        private readonly IArchiveRegistryBackup _registryBackup;
        private readonly ISettingsManager _settingsManager;

        public ArchiveBackup(ILogManager logManager, IArchiveFolderBackup folderBackup,
            IArchiveRegistryBackup registryBackup, IArchiveManifestManager archiveManifestManager,
            ISettingsManager settingsManager)
        {
            _logManager = logManager;
            _folderBackup = folderBackup;
            _registryBackup = registryBackup;
            _archiveManifestManager = archiveManifestManager;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// The three early returns are checked in order, so a group without the save flag is
        /// rejected before its rule flags or manifest are looked at.
        /// </summary>
        [Log]
        public virtual bool Create(ArchiveGroup archiveGroup, ArchiveManifest archiveArchiveManifest,
            ArchiveManifest newArchiveManifest)
        {
            //check action enum for save right
            if ((archiveGroup.Action & PortabilityOperationType.Save) != PortabilityOperationType.Save)
            {
                _logManager.WriteInfo("skipping ArchiveGroup creation, action != save");
                return false;
            }

            //might have verify checked, but no save-specific rules were checked
            if (!archiveGroup.ApplyFileSystemRules && !archiveGroup.ApplyRegistryRules)
            {
                _logManager.WriteInfo("skipping ArchiveGroup creation, apply rules are false");
                return false;
            }

            // Save-once groups are backed up only the first time. An existing manifest at the
            // group's path counts as proof of an earlier save, and that check costs one manifest
            // lookup.
            if (archiveGroup.SaveOnce)
            {
                if (_archiveManifestManager.Exists(archiveGroup.Path))
                {
                    _logManager.WriteDebug(
                        "skipping ArchiveGroup creation, save once is true and archive manifest exists");
                    return false;
                }
            }

            // In parallel mode the folder and registry work are separate thread-pool delegates.
            // Both get the same archiveArchiveManifest and newArchiveManifest objects, so those
            // two objects are used from two threads at once.
            if (_settingsManager.PortabilityParallelRegAndFile)
            {
                Parallel.RunInThreadPool(
                    () =>
                    {
                        if (archiveGroup.ApplyFileSystemRules)
                            _folderBackup.Create(archiveGroup, archiveArchiveManifest, newArchiveManifest);
                        else _logManager.WriteInfo("skipping filesystem");
                    },
                    () =>
                    {
                        if (archiveGroup.ApplyRegistryRules)
                            _registryBackup.Create(archiveGroup.RegistryArchives, archiveArchiveManifest,
                                newArchiveManifest);
                        else _logManager.WriteInfo("skipping registry");
                    }
                );
            }
            else
            {
                // The sequential path does the same work in a fixed order: filesystem first, then
                // registry.
                if (archiveGroup.ApplyFileSystemRules)
                    _folderBackup.Create(archiveGroup, archiveArchiveManifest, newArchiveManifest);
                else _logManager.WriteInfo("skipping filesystem");

                if (archiveGroup.ApplyRegistryRules)
                    _registryBackup.Create(archiveGroup.RegistryArchives, archiveArchiveManifest, newArchiveManifest);
                else _logManager.WriteInfo("skipping registry");
            }

            // True means the group qualified for backup, even when one of the two rule types was
            // skipped.
            return true;
        }
    }
}
