/*
 * Contract for controlling the container service and its work: run state, JIT playback and its
 * reversal, block caching and throttling, shadow VHDs, hard links, cloaking, key redirection,
 * AppStream entries and FlexApp One checks. Many calls take a session id.
 */
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService
{
    public interface IBrisatecContainerService
    {
        bool IsRunning();
        void Start();
        void Stop();

        /// <summary>
        /// iconIndex is optional and becomes -1 when omitted; isolationPrewarm travels as a
        /// separate flag beside isolation.
        /// </summary>
        void JitPlayback(List<Link> links, string packagePath, string vhdMountDir, string vhdPath, bool isolation, bool isolationPrewarm, string packageIcoFile, int sessionid, int iconIndex = -1);

        void ReverseJitPlayback(List<Link> links, string packagePath, string vhdMountDir, string vhdPath, string packageIcoFile);

        /// <summary>
        /// rateLimitKbps is unsigned, so no negative rate can be passed; offsetList arrives as one
        /// string.
        /// </summary>
        void SendCacheRequest(bool cacheAll, string localPath, string offsetList, ulong rateLimitKbps, int sessionId);

        void PostFileAssociation(AssociationModel associationModel);

        List<CacheJob> GetCacheJobs();

        void SetThrottleTarget(decimal target, int sessionId);

        /// <summary>
        /// This overload passes the location, credentials, timestamp and memory cache size in MiB
        /// separately; the next one takes a prebuilt DiskShadow.
        /// </summary>
        void CreateShadowVhd(string region, string accessName, string secretCredential, string containerName, string remotePath, string kind, string localPath, int sessionid, System.DateTime lastModified, int memoryCacheSizeMiB);

        void CreateShadowVhd(DiskShadow shadowDetails, int sessionId);

        void DeleteShadowVhd(string localPath, bool fakeLogoff);

        List<DiskShadow> GetShadowedVhds();

        void CreateHardLink(string path, string target, bool sessionIsolation);

        void DeleteHardLink(string path);

        /// <summary>
        /// isRegistry selects whether path names a registry or file-system location.
        /// </summary>
        void CloakPath(string path, bool isRegistry, int sessionId);

        void DecloakPath(string path, bool isRegistry, int sessionId);

        void DecloakSession(int sessionId);

        void CloakFlexapp(int capIndex, int sessionId);

        void DecloakFlexapp(int capIndex, int sessionId);

        List<string> GetActiveCapFiles();

        void Redirect(string sourceKey, string targetKey);

        void Unredirect(string sourceKey, string targetKey);

        void AddAppStreamInfo(string id, 
            string userSid, 
            string displayName, 
            string launchPath, 
            string launchParams,
            string workingDirectory,
            string iconPath, 
            int iconIndex);

        bool ValidateFlexAppOneExe(string file);

    }
}
