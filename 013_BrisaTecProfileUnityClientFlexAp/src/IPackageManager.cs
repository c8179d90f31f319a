using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IPackageManager
    {
        List<PuncPackage> Translate(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool isLogoff, bool enableCloaking, bool enableCacheThrottle, int flexAppVhdMountTimeoutMs, int flexAppBulkMountMaxGroupSize, int maxTries, int sleepBetweenTriesMs);
        void DownloadIcos(List<PuncPackage> packages, int maxTries, int sleepBetweenTriesMs);
        void CreateFolders(List<PuncPackage> packages);
        void DeleteFolders(List<PuncPackage> packages);
        void DeleteBulkMountFolders(List<PuncPackage> packages);
        bool CloudFileExists(string path);
    }
}
