/*
 * Declares restoring a list of FolderArchive items. The user-profile manifest comes first and the
 * archive manifest second, the reverse of the order in the backup calls.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore
{
    interface IArchiveFolderRestore
    {
        void Restore(IList<FolderArchive> folderArchives, ArchiveManifest userProfileArchiveManifest, ArchiveManifest archiveArchiveManifest);
    }
}
