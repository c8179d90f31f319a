/*
 * Declares registry backup in two forms. One handles a batch of RegistryArchive items with the
 * archive's manifest and a new manifest. The other handles one item without any manifest.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly by default.
    /// </summary>
    interface IArchiveRegistryBackup
    {
        void Create(IEnumerable<RegistryArchive> registryArchives, ArchiveManifest archiveArchiveManifest,
           ArchiveManifest newArchiveManifest);
        void Create(RegistryArchive registryArchive);
    }
}
