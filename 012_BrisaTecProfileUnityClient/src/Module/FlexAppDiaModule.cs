/*
 * Adapts the module interface to the latest FlexApp implementation by forwarding each call and
 * filling in the extra arguments it needs. Tuning values such as the VHD mount timeout, bulk-mount
 * group size and retry count are read from the settings manager on every call rather than supplied
 * by callers. Error handling, event logging and filter evaluation are passed in as delegates bound
 * to the injected error handler and filter manager.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.FlexApp;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class FlexAppDiaModule : IFlexAppDiaModule
    {
        private readonly IFlexAppDiaModule_Latest _flexAppDiaModuleLatest;
        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IFilterManager _filterManager;
        private readonly IAppPaths _appPaths;
        private readonly ITriggerExeCommand _triggerExeCommand;

        public FlexAppDiaModule(ILogManager logManager, IFlexAppDiaModule_Latest flexAppDiaModuleLatest,
            ISettingsManager settingsManager,
            IModuleErrorHandler moduleErrorHandler, IFilterManager filterManager, IAppPaths appPaths,
            ITriggerExeCommand triggerExeCommand)
        {
            _logManager = logManager;
            _flexAppDiaModuleLatest = flexAppDiaModuleLatest;
            _settingsManager = settingsManager;
            _moduleErrorHandler = moduleErrorHandler;
            _filterManager = filterManager;
            _appPaths = appPaths;
            _triggerExeCommand = triggerExeCommand;
        }

        public virtual void RunFlexAppSysTrayAsync()
        {
            var exe = _appPaths.ProfileUnityNetClientSysTrayExe;
            _logManager.WriteDebug("exe  : " + exe);

            // The executable is started de-elevated with an empty argument string; this method
            // does not wait for or check the launched process.
            _triggerExeCommand.RunDeelevatedAsync(exe, "", true);
        }

        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking,
            bool enableCacheThrottling, Filter cacheThrottleFilter, decimal cacheThrottleTarget,
            bool applicationPreservationMode)
        {
            // Only the settings-derived arguments and delegates are added here; Logon binds
            // _filterManager.Process, while Logoff binds ProcessTriggerLogoffAware, so filters go
            // through a different method on each path.
            _flexAppDiaModuleLatest.Logon(
                flexAppDias,
                iniFileNameAndPathHash,
                enableCloaking,
                enableCacheThrottling,
                cacheThrottleFilter,
                cacheThrottleTarget,
                _settingsManager.AsyncModule,
                _settingsManager.FlexAppVhdMountTimeoutMs,
                _settingsManager.FlexAppNonJitCutReplayInBulk,
                _settingsManager.FlexAppNonJitCutReplayInParallel,
                _settingsManager.FlexAppBulkMountMaxGroupSize,
                applicationPreservationMode,
                _moduleErrorHandler.Handle,
                _moduleErrorHandler.LogToEventLog,
                _filterManager.Process,
                _settingsManager.FlexAppMaxTries,
                _settingsManager.FlexAppSleepBetweenTriesMs);
        }

        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking,
            bool enableCacheThrottle)
        {
            // Logoff forwards fewer settings than Logon: no async flag, no replay options and no
            // application preservation mode are passed.
            _flexAppDiaModuleLatest.Logoff(
                flexAppDias,
                iniFileNameAndPathHash,
                enableCloaking,
                enableCacheThrottle,
                _settingsManager.FlexAppVhdMountTimeoutMs,
                _settingsManager.FlexAppBulkMountMaxGroupSize,
                _moduleErrorHandler.Handle,
                _filterManager.ProcessTriggerLogoffAware,
                _settingsManager.FlexAppMaxTries,
                _settingsManager.FlexAppSleepBetweenTriesMs);
        }

        public void ClearCache()
        {
            // Clearing is delegated with a null argument, and the latest implementation decides
            // what null means.
            _flexAppDiaModuleLatest.ClearCache(null);
        }
    }
}
