/*
 * Declares registry restore in two forms. One handles a batch of RegistryArchive items with the
 * user-profile and archive manifests. The other handles a single item without any manifest.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore
{
    interface IArchiveRegistryRestore
    {
       void Restore(IEnumerable<RegistryArchive> registryArchives, ArchiveManifest userProfileArchiveManifest, ArchiveManifest archiveArchiveManifest);
       void Restore(RegistryArchive registryArchive);

    }
}
