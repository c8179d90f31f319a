using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    /// <summary>
    /// The manifest form that is written: one manifest file per archive path, and copies in the
    /// user profile for logon and logoff.
    /// </summary>
    internal interface IArchiveManifestSplitManager : IArchiveManifestSingleManager
    {
        void Save(ArchiveManifest archiveManifest);
        void SaveToUserProfileLogon(ArchiveManifest archiveManifest);
        void SaveToUserProfileLogff(ArchiveManifest archiveManifest);
    }
}
