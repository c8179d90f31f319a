/*
 * Declares backing up an ArchiveGroup with two manifests: the archive's existing one first, then a
 * new one. It returns nothing.
 */
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup
{
    internal interface IArchiveFolderBackup
    {
        void Create(ArchiveGroup archiveGroup, ArchiveManifest archiveArchiveManifest,
           ArchiveManifest newArchiveManifest);
    }
}
