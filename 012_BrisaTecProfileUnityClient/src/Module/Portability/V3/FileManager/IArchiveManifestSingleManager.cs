using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    /// <summary>
    /// The older manifest form: one file beside the archives, and copies in the user profile
    /// for logon and logoff. It is only read; manifests are written in the split form.
    /// </summary>
    internal interface IArchiveManifestSingleManager
    {
        bool Exists(List<string> paths);
        ArchiveManifest Load(List<string> paths);
        bool ExistsInUserProfileLogon();
        ArchiveManifest LoadFromUserProfileLogon();
        bool ExistsInUserProfileLogoff();
        ArchiveManifest LoadFromUserProfileLogoff();
    }
}
