/*
 * Contract that Translates FlexAppDia entries, with an ini path hash string, into Package objects.
 * It then runs DownloadIcos on a package list and creates or deletes folders for it, with a
 * separate delete step for bulk mount folders.
 */
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface IPackageManager
    {
        List<Package> Translate(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
        void DownloadIcos(List<Package> packages);
        void CreateFolders(List<Package> packages);
        void DeleteFolders(List<Package> packages);
        void DeleteBulkMountFolders(List<Package> packages);
    }
}
