/*
 * Declares loading, existence checks and saving of an ArchiveManifest. Each operation has three
 * forms: caller-given paths, and fixed user-profile logon and logoff locations.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    interface IArchiveManifestManager
    {
        /// <summary>
        /// Takes a sequence of candidate paths rather than one. How the manifest is found among
        /// them is left to the implementation.
        /// </summary>
        ArchiveManifest Load(IEnumerable<string> paths);
        ArchiveManifest LoadFromUserProfileLogoff();
        ArchiveManifest LoadFromUserProfileLogon();
        bool Exists(IEnumerable<string> paths);
        bool ExistsInUserProfileLogoff();
        bool ExistsInUserProfileLogon();
        /// <summary>
        /// Takes no path, unlike Load and Exists, so the destination is not chosen by the caller.
        /// </summary>
        void Save(ArchiveManifest archiveManifest);
        void SaveToUserProfileLogff(ArchiveManifest archiveManifest);
        void SaveToUserProfileLogon(ArchiveManifest archiveManifest);
    }
}
