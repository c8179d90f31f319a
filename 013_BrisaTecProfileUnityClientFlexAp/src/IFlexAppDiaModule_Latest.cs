using System;
using System.Collections.Generic;
using System.Diagnostics;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    /// <summary>
    /// Logon and Logoff take enableCloaking, the same flag that IEnvironmentSettingManager.Load
    /// receives, and the client's FlexApp settings and its error, event log and filter callbacks.
    /// The other members serve the FlexApp tool, which runs with the default settings.
    /// </summary>
    public interface IFlexAppDiaModule_Latest
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking,
            bool enableCacheThrottle, Filter cacheThrottleFilter, decimal cacheThrottleTarget, bool asyncModule,
            int flexAppVhdMountTimeoutMs, bool nonJitCutReplayInBulk, bool nonJitCutReplayInParallel,
            int flexAppBulkMountMaxGroupSize, bool applicationPreservationMode,
            Func<Model.Module, Action, bool> handle, Action<string, string, EventLogEntryType> logToEventLog,
            Func<Filter, bool> filter, int maxTries, int sleepBetweenTriesMs);
        void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking,
            bool enableCacheThrottle, int flexAppVhdMountTimeoutMs, int flexAppBulkMountMaxGroupSize,
            Func<Model.Module, Action, bool> handle, Func<Filter, bool> filter, int maxTries, int sleepBetweenTriesMs);
        void ClearCache(string hash);
        void ClearShadowCache();
        List<PuncPackage> GetPackagesInstalledForAnyone();
        PuncPackage GetPackage(string path, bool jitCut);
        List<PuncPackage> GetPackages(List<string> paths, bool jitCut);
        void Install(List<PuncPackage> packages);
        void Uninstall(List<PuncPackage> packages);
        void DaveJitCutInstall(List<string> paths, int sessionId);
    }
}
