using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore
{
    /// <summary>
    /// Restores one archive group: its folder archives, then its registry archives, each when
    /// the rule applies them; a "restore once" rule runs only until its marker is written.
    /// </summary>
    internal class ArchiveRestore : IArchiveRestore
    {
        private readonly ILogManager _logManager;
        private readonly IArchiveFolderRestore _archiveFolderRestore;
        private readonly IArchiveRegistryRestore _archiveRegistryRestore;
        private readonly IRestoreMarkerManager _restoreMarkerManager;

        public ArchiveRestore(ILogManager logManager, IArchiveFolderRestore archiveFolderRestore, IArchiveRegistryRestore archiveRegistryRestore,
            IRestoreMarkerManager restoreMarkerManager)
        {
            _logManager = logManager;
            _archiveFolderRestore = archiveFolderRestore;
            _archiveRegistryRestore = archiveRegistryRestore;
            _restoreMarkerManager = restoreMarkerManager;
        }

        [Log]
        public virtual void Restore(ArchiveGroup archiveGroup, ArchiveManifest userProfileArchiveManifest, ArchiveManifest archiveArchiveManifest)
        {
            // Only the Restore bit matters here; a group with only Save is skipped.
            if ((archiveGroup.Action & PortabilityOperationType.Restore) != PortabilityOperationType.Restore)
            {
                _logManager.WriteInfo("skipping ArchiveGroup restore, action != restore");
                return;
            }

            // The marker is keyed by save path, tracking path and rule uid, the same three Save
            // below gets.
            if (archiveGroup.RestoreOnce && _restoreMarkerManager.Exists(archiveGroup.SavePath, archiveGroup.RestoreOnceTrackingPath, archiveGroup.Uid))
            {
                _logManager.WriteInfo("skipping ArchiveGroup restore, restore once and already restored");
                return;
            }

            // Folders are restored before the registry.
            if (archiveGroup.ApplyFileSystemRules)
                _archiveFolderRestore.Restore(archiveGroup.FolderArchives, userProfileArchiveManifest, archiveArchiveManifest);
            else _logManager.WriteInfo("skipping filesystem");

            if (archiveGroup.ApplyRegistryRules)
                _archiveRegistryRestore.Restore(archiveGroup.RegistryArchives, userProfileArchiveManifest, archiveArchiveManifest);
            else _logManager.WriteInfo("skipping registry");

            // Written only after both steps return. If either throws, no marker is written and the
            // next logon tries again. It is also written when both steps were skipped or no
            // archive was found.
            if (archiveGroup.RestoreOnce)
            {
                _restoreMarkerManager.Save(archiveGroup.SavePath, archiveGroup.RestoreOnceTrackingPath, archiveGroup.Uid);
            }
        }
    }
}
