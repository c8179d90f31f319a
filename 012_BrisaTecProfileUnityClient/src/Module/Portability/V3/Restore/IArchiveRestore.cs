/*
 * Declares restoring an ArchiveGroup, with the user-profile manifest passed before the archive
 * manifest. It returns nothing.
 */
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore
{
    interface IArchiveRestore
    {
        void Restore(ArchiveGroup archiveGroup, ArchiveManifest userProfileArchiveManifest, ArchiveManifest archiveArchiveManifest);
    }
}
