/*
 * Applies App-V package entries for a user session. At logon, each entry whose filter passes is
 * published, removed or has all packages removed through the App-V command wrapper. At logoff,
 * entries that were published are reversed. Logon runs only when the async-module setting is on
 * and handles entries in parallel. Each entry runs under a machine-wide named mutex built from a
 * hash of its package path, so two handlers of the same package never overlap. Cloud-path and
 * local-cache entries are copied to a local cache first, and unfinished copy tasks are returned to
 * the caller. LoadClientServiceData must run before Replay, because Replay reads the flag it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Module.FlexAppOnes;
using BrisaTec.Sys.Io.Cloud;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    ///     Appv Module
    /// </summary>
    internal class AppvModule : IAppvModule
    {
        /// <summary>
        ///     DefaultLocalCachePath
        /// </summary>
        private const string DefaultLocalCachePath = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Cache\APPV";

        /// <summary>
        ///     _isUserSameAsClientService
        /// </summary>
        private bool _isUserSameAsClientService = false;

        /// <summary>
        ///     _isClientServiceInstalled
        /// </summary>
        private bool _isClientServiceInstalled = false;

        /// <summary>
        /// The collaborators below are injected once by the constructor and never reassigned.
        /// </summary>
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IComputerInfo _computerInfo;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ISettingsManager _settingsManager;
        private readonly IHashManager _hashManager;
        private readonly IFileCache _fileCache;
        private readonly IAppVExeCommand _appVExeCommand;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="logManager"></param>
        /// <param name="filterModule"></param>
        /// <param name="moduleErrorHandler"></param>
        /// <param name="computerInfo"></param>
        /// <param name="prouNetClientService"></param>
        /// <param name="fileSystem"></param>
        /// <param name="settingsManager"></param>
        /// <param name="hashManager"></param>
        /// <param name="fileCache"></param>
        /// <param name="appVExeCommand"></param>
        public AppvModule(
            ILogManager logManager,
            IFilterModule filterModule,
            IModuleErrorHandler moduleErrorHandler,
            IComputerInfo computerInfo,
            IProuNetClientService prouNetClientService,
            ICloudFileSystemReadOnly fileSystem,
            ISettingsManager settingsManager, 
            IHashManager hashManager,
            IFileCache fileCache,
            IAppVExeCommand appVExeCommand)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _computerInfo = computerInfo;
            _prouNetClientService = prouNetClientService;
            _fileSystem = fileSystem;
            _settingsManager = settingsManager;
            _hashManager = hashManager;
            _fileCache = fileCache;
            _appVExeCommand = appVExeCommand;
        }

        /// <summary>
        ///     AppvApp Logon
        /// </summary>
        /// <param name="appvApps"></param>
        /// <returns></returns>
        public List<Task> Logon(IList<AppvApp> appvApps)
        {
            // Starts empty, so the caller always gets a list and never null, even when nothing is
            // processed.
            var backgroundDownloadTasks = new List<Task>();
            // Both gates must pass: the async-module setting must be on and at least one entry's
            // filter must be true. An empty list runs nothing. Filters are evaluated again per
            // entry later, so passing here only means some entry may apply.
            if (_settingsManager.AsyncModule && ShouldProcessingBePerformed(appvApps))
            {
                backgroundDownloadTasks = ProcessLogon(appvApps);
            }
            return backgroundDownloadTasks;
        }      

        /// <summary>
        ///     AppvApp Logoff
        /// </summary>
        /// <param name="appvApps"></param>
        public void Logoff(IList<AppvApp> appvApps)
        {
            // Unlike Logon, logoff does not consult the async-module setting; ProcessLogoff checks
            // instead that the App-V client responds.
            if (ShouldProcessingBePerformed(appvApps))
            {
                ProcessLogoff(appvApps);
            }
        }

        private bool ShouldProcessingBePerformed(IEnumerable<AppvApp> appvApps)
        {
            // An empty list returns false before any filter is evaluated.
            if (!appvApps.Any())
            {
                return false;
            }

            // Any stops at the first entry whose filter passes, so filters of later entries are
            // not evaluated here.
            return appvApps.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        ///     ProcessLogon
        /// </summary>
        /// <param name="appvApps"></param>
        /// <returns></returns>
        [Log]
        protected virtual List<Task> ProcessLogon(IList<AppvApp> appvApps)
        {
            // Checked again here, so a direct call with the setting off returns an empty list
            // without touching App-V.
            if (!_settingsManager.AsyncModule)
            {
                _logManager.WriteDebug("_settingsManager.AsyncModule == false, done");
                return new List<Task>();
            }

            // A failure to enable is only logged, and processing of the entries continues
            // regardless.
            if (!_appVExeCommand.IsEnabled())
            {
                _logManager.WriteDebug("Attempting to enable App-V...");
                try
                {
                    _appVExeCommand.EnableAppV();
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("App-V service could not be enabled: " + ex.Message);
                }
            }

            // Must run before the parallel loop, because Replay reads _isUserSameAsClientService,
            // which this call sets on the shared instance.
            LoadClientServiceData();

            // Shared by all parallel workers; Logon(appvApp, list) appends to it only while
            // holding a lock on the list itself.
            var backgroundDownloadTasks = new List<Task>();
            // Processing runs in parallel rather than synchronously
            Framework.Sys.Threading.Tasks.Parallel.ForEach(appvApps, appvApp =>
            {
                // Each entry runs inside the module error handler, and the
                // LayeredAppParallelEvaluation setting is handed to the parallel loop.
                _moduleErrorHandler.Handle(Model.Module.AppVApps, () =>
                {
                    Logon(appvApp, backgroundDownloadTasks);
                });
            }, _settingsManager.LayeredAppParallelEvaluation);

            // The returned tasks may still be copying files; the caller receives them to wait on
            // later.
            _logManager.WriteDebug($"passing on {backgroundDownloadTasks.Count} backgroundDownloadTasks to finish downloading later");
            return backgroundDownloadTasks;
        }

        /// <summary>
        ///     Logon
        /// </summary>
        /// <param name="appvApp"></param>
        /// <param name="masterBackgroundDownloadTasks"></param>
        [Log]
        protected virtual void Logon(AppvApp appvApp, List<Task> masterBackgroundDownloadTasks)
        {
            try
            {
                // A null path is hashed as the text "null", so all entries without a path share
                // one mutex.
                string hash = _hashManager.HashString(appvApp.Path ?? "null");
                List<Task> backgroundDownloadTasks = null;
                // The Global\ prefix makes the named mutex visible across sessions on the machine,
                // so work on the same package path is serialized between processes. The wait is
                // bounded at 60000 ms, which is one minute.
                MutexUtil.MutexLock("Global\\AppvModule-" + hash, 60000, _logManager, () =>
                {
                    backgroundDownloadTasks = LogonInternal(appvApp);
                });
                // Null when the filter rejected the entry or the action was a removal; only Replay
                // produces tasks.
                if (backgroundDownloadTasks != null)
                {
                    // The lock is required because List<T>.AddRange is not thread-safe and several
                    // workers add to this list concurrently.
                    lock (masterBackgroundDownloadTasks)
                    {
                        masterBackgroundDownloadTasks.AddRange(backgroundDownloadTasks);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are caught and logged here, so one failing entry does not end the
                // parallel loop; the outer error handler sees only what escapes this catch.
                _logManager.WriteWarning("AppvModule.Logon error " + e.GetType().Name + " " + e.Message);
            }
        }

        [Log]
        protected virtual List<Task> LogonInternal(AppvApp appvApp)
        {
            _logManager.WriteDebug(appvApp);

            // Each entry's own filter is checked, even though ShouldProcessingBePerformed only
            // proved that some entry passes.
            if (!_filterModule.Process(appvApp.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process, done");
                return null;
            }

            List<Task> backgroundDownloadTasks = null;
            // RemoveAllApps reverses every package and uses this entry's path only for the mutex.
            // RemoveApp reverses just this package. Network and LocalCache both replay and differ
            // only in what GetCachePath returns.
            if (appvApp.Action == AppvAppActionType.RemoveAllApps)
            {
                _appVExeCommand.ReverseAll();
            }
            else if (appvApp.Action == AppvAppActionType.RemoveApp)
            {
                Reverse(appvApp);
            }
            else if (appvApp.Action == AppvAppActionType.Network || appvApp.Action == AppvAppActionType.LocalCache)
            {
                backgroundDownloadTasks = Replay(appvApp);
            }
            else
            {
                // Any other action fails the entry; the Logon overload catches and logs the
                // exception.
                throw new Exception($"unexpected Action '{appvApp.Action}'");
            }
            return backgroundDownloadTasks;
        }        

        /// <summary>
        ///     ProcessLogOff
        /// </summary>
        /// <param name="appvApps"></param>
        [Log]
        protected virtual void ProcessLogoff(IList<AppvApp> appvApps)
        {
            // If the client does not respond, every entry is skipped and nothing is reversed.
            if (!_appVExeCommand.AppVClientIsHealthy())
            {
                _logManager.WriteInfo($"Logoff exiting: App-V not responding");
                return;
            }

            // Loaded again for the logoff pass; the flags live on the instance and are overwritten
            // on each pass.
            LoadClientServiceData();
            // Entries are handled one at a time here, not in parallel as at logon.
            foreach (AppvApp appvApp in appvApps)
            {
                _moduleErrorHandler.Handle(Model.Module.AppVApps, () => { Logoff(appvApp); });
            }
        }

        /// <summary>
        ///     Logoff
        /// </summary>
        /// <param name="appvApp"></param>
        [Log]
        protected virtual void Logoff(AppvApp appvApp)
        {
            // Uses the same mutex naming as logon, so a logoff reverse and a logon replay of one
            // path never overlap across processes.
            string hash = _hashManager.HashString(appvApp.Path ?? "null");
            MutexUtil.MutexLock("Global\\AppvModule-" + hash, 60000, _logManager, () =>
            {
                LogoffInternal(appvApp);
            });

        }

        [Log]
        protected virtual void LogoffInternal(AppvApp appvApp)
        {
            _logManager.WriteDebug(appvApp);

            // Uses the logoff-aware variant of the filter check rather than the one used at logon.
            if (!_filterModule.ProcessTriggerLogoffAware(appvApp.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // Removal entries did their work at logon; at logoff only entries with other actions
            // are reversed, undoing their logon replay.
            if (appvApp.Action == AppvAppActionType.RemoveAllApps || appvApp.Action == AppvAppActionType.RemoveApp)
            {
                _logManager.WriteDebug("Action == RemoveAllApps or RemoveApp, will not process");
                return;
            }

            Reverse(appvApp);
        }

        /// <summary>
        ///     LoadClientServiceData
        /// </summary>
        [Log]
        protected virtual void LoadClientServiceData()
        {
            // Stored in instance fields shared by every entry of the pass;
            // _isUserSameAsClientService is later passed to ReplayWithConfig.
            _isClientServiceInstalled = _prouNetClientService.IsInstalled();
            _isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug($"_isClientServiceInstalled  : {_isClientServiceInstalled}");
            _logManager.WriteDebug($"_isUserSameAsClientService : {_isUserSameAsClientService}");
        }

        /// <summary>
        ///     Replay
        /// </summary>
        /// <param name="appvApp"></param>
        /// <returns></returns>
        [Log(Args = true)]
        protected virtual List<Task> Replay(AppvApp appvApp)
        {
            List<Task> backgroundDownloadTasks = new List<Task>();

            // Null for a non-cloud Network entry, in which case the cache calls below receive a
            // null cache root.
            string cachePath = GetCachePath(appvApp);
            // Passes false where Reverse passes true. A returned copy task may still be writing
            // the file, so it is handed back rather than awaited.
            string file = _fileCache.Cache(appvApp.Path, cachePath, false, out Task copyTask);
            if (copyTask != null)
            {
                backgroundDownloadTasks.Add(copyTask);
            }
            // A null result falls back to the original path; for example, a Network entry keeps
            // its share path.
            if (file == null)
            {
                file = appvApp.Path;
            }

            string deploymentConfigurationFile = null;
            // Both configuration files are optional and go through the same cache-then-fallback
            // steps; an empty setting stays empty.
            if (!String.IsNullOrEmpty(appvApp.DeploymentConfigurationFile))
            {
                deploymentConfigurationFile = _fileCache.Cache(appvApp.DeploymentConfigurationFile, cachePath, false, out Task copyTask2);
                if (copyTask2 != null)
                {
                    backgroundDownloadTasks.Add(copyTask2);
                }
            }
            if (deploymentConfigurationFile == null)
            {
                deploymentConfigurationFile = appvApp.DeploymentConfigurationFile;
            }

            string userConfigurationFile = null;
            if (!String.IsNullOrEmpty(appvApp.UserConfigurationFile))
            {
                userConfigurationFile = _fileCache.Cache(appvApp.UserConfigurationFile, cachePath, false, out Task copyTask3);
                if (copyTask3 != null)
                {
                    backgroundDownloadTasks.Add(copyTask3);
                }
            }
            if (userConfigurationFile == null)
            {
                userConfigurationFile = appvApp.UserConfigurationFile;
            }

            // Only the package file is checked; the configuration paths are passed on as resolved.
            // Copy tasks already started are still returned when the package is missing.
            if (!_fileSystem.File.Exists(file))
            {
                _logManager.WriteWarning("file '" + file + "' does not exist, done.");
                return backgroundDownloadTasks;
            }

            // The second argument is the flag loaded by LoadClientServiceData.
            _appVExeCommand.ReplayWithConfig(file, _isUserSameAsClientService ? true : false, deploymentConfigurationFile, userConfigurationFile);
            return backgroundDownloadTasks;
        }

        /// <summary>
        ///     Reverse
        /// </summary>
        /// <param name="appvApp"></param>
        [Log]
        protected virtual void Reverse(AppvApp appvApp)
        {
            if (appvApp != null)
            {
                _logManager.WriteDebug(appvApp);
            }

            // Resolves the same cache location as Replay, so the copy cached at logon is the one
            // looked up here.
            var cachePath = GetCachePath(appvApp);
            // Passes true where Replay passes false, and falls back to the original path when the
            // cache returns null. Any copy task is discarded.
            var file = _fileCache.Cache(appvApp.Path, cachePath, true, out Task _) ?? appvApp.Path;

            if (!_fileSystem.File.Exists(file))
            {
                _logManager.WriteWarning("file '" + file + "' does not exist, done.");
                return;
            }

            // The usage count decides the second argument: a count of 0 gives true, a count of 2
            // gives false.
            var count = _fileCache.UsageCount(file, cachePath);

            _appVExeCommand.Reverse(file, count == 0);
        }

        /// <summary>
        ///     GetCachePath
        /// </summary>
        /// <param name="appvApp"></param>
        /// <returns></returns>
        [Log]
        protected virtual string GetCachePath(AppvApp appvApp)
        {
            // A cloud path forces the local-cache branch whatever the entry's action is.
            var isCloud = _fileSystem.Path.IsCloud(appvApp.Path);
            if (appvApp.Action == AppvAppActionType.LocalCache || isCloud)
            {
                if (isCloud)
                {
                    _logManager.WriteDebug("path is a cloud path, will ignore specified action and treat as 'LocalCache'");
                }

                string cachePath;
                if (!string.IsNullOrEmpty(appvApp.LocalCacheOverridePath))
                {
                    cachePath = appvApp.LocalCacheOverridePath;
                }
                else
                {
                    cachePath = DefaultLocalCachePath;
                }

                // Both an override path and the default path may contain environment variables;
                // for example, with a system drive of C: the default expands to
                // "C:\ProgramData\Renvetor\ProfileUnity\Cache\APPV".
                cachePath = Environment.ExpandEnvironmentVariables(cachePath);

                return cachePath;
            }
            // A non-cloud Network entry has no cache root.
            return null;
        }
    }
}
