/*
 * Declares backing up an ArchiveGroup with two manifests: the archive's existing one first, then a
 * new one. The bool result reports the outcome to the caller.
 */
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup
{
    internal interface IArchiveBackup
    {
        bool Create(ArchiveGroup archiveGroup, ArchiveManifest archiveArchiveManifest,
           ArchiveManifest newArchiveManifest);
    }
}
