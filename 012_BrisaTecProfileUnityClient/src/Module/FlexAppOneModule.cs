/*
 * Applies and removes FlexApp One layers by running the layer's executable with generated
 * command-line switches at user logon and logoff. Logon runs only when the AsyncModule setting is
 * on and at least one item's filter matches. Items are processed in parallel, and each file is
 * copied into a local cache when needed before it is validated and launched asynchronously. Cache
 * download tasks are collected into a shared list and returned for the caller to finish later.
 * Logoff processes items one by one, starts each stop/clean run on its own task, and waits for
 * them with a bounded timeout. Both phases lock a machine-wide mutex named from a hash of the
 * item's path, so logon and logoff of the same layer never overlap. The result of the "user same
 * as service" check is cached in a field shared by both phases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.FlexAppOnes;
using BrisaTec.Sys.Io.Cloud;

namespace BrisaTec.ProfileUnity.Client.Module
{
    class FlexAppOneModule : IFlexAppOneModule
    {
        #region Constant Declarations
        /// <summary>
        /// Used only when an item has no LocalCachePathOverride; its environment variables are
        /// expanded in GetCachePath.
        /// </summary>
        private const string DefaultLocalCachePath = @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Cache\FlexAppOne";
        /// <summary>
        /// Passed as the wait timeout to MutexUtil.MutexLock for both logon and logoff.
        /// </summary>
        private const int MutexTimeout = 60000;
        /// <summary>
        /// Added to the per-task allowance in ProcessLogoff's WaitAll timeout, which is in
        /// milliseconds.
        /// </summary>
        private const int LogoffTaskTimeout = 5;
        #endregion

        #region Field Declarations
        private readonly ICommandLineManager _commandLineManager;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ISettingsManager _settingsManager;
        private readonly IHashManager _hashManager;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly IFileCache _fileCache;
        private readonly IComputerInfo _computerInfo;
        private readonly ITriggerExeCommand _triggerExeCommand;
        private readonly IBrisatecContainerService _brisatecContainerService;

        /// <summary>
        /// Null until the first call to BuildLogonArgs, BuildLogoffArgs or WillDeelevate queries
        /// the client service; after that, the value is reused for every item.
        /// </summary>
        private bool? _isUserSameAsClientService;
        private bool? _isRemoteDesktopServicesRoleInstalled;
        #endregion

        #region Constructors
        public FlexAppOneModule(ILogManager logManager,
            IFilterModule filterModule,
            IModuleErrorHandler moduleErrorHandler,
            ICloudFileSystemReadOnly fileSystem,
            ICommandLineManager commandLineManager,
            ISettingsManager settingsManager,
            IHashManager hashManager,
            IProuNetClientService prouNetClientService,
            IFileCache fileCache,
            IComputerInfo computerInfo,
            ITriggerExeCommand triggerExeCommand,
            IBrisatecContainerService brisatecContainerService
        )
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _fileSystem = fileSystem;
            _commandLineManager = commandLineManager;
            _settingsManager = settingsManager;
            _hashManager = hashManager;
            _prouNetClientService = prouNetClientService;
            _fileCache = fileCache;
            _computerInfo = computerInfo;
            _triggerExeCommand = triggerExeCommand;
            _brisatecContainerService = brisatecContainerService;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns an empty list when AsyncModule is off or no item's filter matches; otherwise it
        /// returns the pending cache downloads for the caller to await.
        /// </summary>
        public virtual List<Task> Logon(IList<FlexAppOne> flexAppOnes)
        {
            var backgroundDownloadTasks = new List<Task>();
            if (_settingsManager.AsyncModule && ShouldProcessingBePerformed(flexAppOnes))
            {
                backgroundDownloadTasks = ProcessLogon(flexAppOnes);
            }
            return backgroundDownloadTasks;
        }

        public void Logoff(IList<FlexAppOne> flexAppOnes)
        {
            if (ShouldProcessingBePerformed(flexAppOnes))
            {
                ProcessLogoff(flexAppOnes);
            }
        }

        /// <summary>
        /// Empty input gives false; otherwise true when at least one filter passes. LogonInternal
        /// and LogoffInternal still re-check each item's own filter.
        /// </summary>
        private bool ShouldProcessingBePerformed(IEnumerable<FlexAppOne> flexAppOnes)
        {
            if (!flexAppOnes.Any())
            {
                return false;
            }

            return flexAppOnes.Any(x => _filterModule.Process(x.Filter));
        }

        [Log]
        protected virtual List<Task> ProcessLogon(IList<FlexAppOne> flexAppOnes)
        {
            if (!_settingsManager.AsyncModule)
            {
                _logManager.WriteDebug("_settingsManager.AsyncModule == false, done");
                return new List<Task>();
            }

            var backgroundDownloadTasks = new List<Task>();
            // Items run in parallel, with the LayeredAppParallelEvaluation setting passed as the
            // third argument, and each item goes through the module error handler. All items
            // append to the same backgroundDownloadTasks list.
            Framework.Sys.Threading.Tasks.Parallel.ForEach(flexAppOnes, flexAppOne => _moduleErrorHandler.Handle(Model.Module.FlexAppOnes,
                () => Logon(flexAppOne, backgroundDownloadTasks)), _settingsManager.LayeredAppParallelEvaluation);
            _logManager.WriteDebug($"passing on {backgroundDownloadTasks.Count} {nameof(backgroundDownloadTasks)} to finish downloading later");
            return backgroundDownloadTasks;
        }


        [Log]
        protected virtual void Logon(FlexAppOne flexAppOne, List<Task> backgroundDownloadTasks)
        {
            try
            {
                // A null path hashes the literal "null", so every item without a path shares one
                // mutex.
                var flexAppIdentifierHash = _hashManager.HashString(flexAppOne.Path ?? "null");
                // The "Global\" prefix puts the mutex in the machine-wide namespace, so it
                // serializes all sessions. Logoff builds the identical name, which stops logon and
                // logoff of one path from overlapping.
                var mutexName = $"Global\\FlexAppOneModule-{flexAppIdentifierHash}";
                // Assigned inside the mutex callback; it stays null when LogonInternal skips the
                // item.
                List<Task> bgDownloadTasks = null;
                MutexUtil.MutexLock(mutexName, MutexTimeout, _logManager, () =>
                {
                    bgDownloadTasks = LogonInternal(flexAppOne);
                });

                if (bgDownloadTasks != null)
                {
                    // Locked because ProcessLogon calls this method from several parallel workers
                    // that share one List<Task>, and List<Task> is not thread-safe.
                    lock (backgroundDownloadTasks)
                    {
                        backgroundDownloadTasks.AddRange(bgDownloadTasks);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so one failing item does not stop the
                // rest.
                _logManager.WriteWarning($"{nameof(FlexAppOneModule)}.{nameof(Logon)} error {ex.GetType().Name} {ex.Message}");
            }
        }

        [Log]
        protected virtual List<Task> LogonInternal(FlexAppOne flexAppOne)
        {
            _logManager.WriteDebug(flexAppOne);
            if (!_filterModule.Process(flexAppOne.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return null;
            }

            if (string.IsNullOrEmpty(flexAppOne.Path))
            {
                _logManager.WriteWarning("path was not provided, done.");
                return null;
            }

            var originalFile = flexAppOne.Path;
            // isFa1File is true for a ".exe" path and isExeFile is true for a ".fa1" path. Both
            // tests ignore case.
            var isFa1File = flexAppOne.Path.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase);
            var isExeFile = flexAppOne.Path.EndsWith(".fa1", StringComparison.InvariantCultureIgnoreCase);
            if (!isFa1File && !isExeFile)
            {
                _logManager.WriteWarning("file was not .fa1 or .exe, done.");
                return null;
            }

            // Removes the four-character extension and swaps it. For example, "app.fa1" (isExeFile
            // true) gives exeFileName "app.exe" and keeps fa1FileName as "app.fa1", while
            // "app.exe" keeps exeFileName and gives fa1FileName "app.fa1".
            var exeFileName = isFa1File ? originalFile : flexAppOne.Path.Substring(0, flexAppOne.Path.Length - 4) + ".exe";
            var fa1FileName = isExeFile ? originalFile : flexAppOne.Path.Substring(0, flexAppOne.Path.Length - 4) + ".fa1";
            var cachePath = GetCachePath(flexAppOne);

            Task originalFileDownloadTask = null;
            Task fa1FileDownloadTask = null;
            string cachedOriginalFile;
            // A ".fa1" path caches both the .exe and the .fa1 file. A ".exe" path caches only the
            // .exe file.
            if (isExeFile)
            {
                cachedOriginalFile = _fileCache.Cache(exeFileName, cachePath, false, out originalFileDownloadTask);
                _fileCache.Cache(fa1FileName, cachePath, false, out fa1FileDownloadTask);
            }
            else
            {
                cachedOriginalFile = _fileCache.Cache(exeFileName, cachePath, false, out originalFileDownloadTask);
            }

            // Falls back to the configured path when the cache returns no local file. This ".fa1"
            // test is case-sensitive, unlike the checks above.
            var fileToReplay = cachedOriginalFile ?? flexAppOne.Path;
            if (fileToReplay.EndsWith(".fa1"))
            {
                fileToReplay = fileToReplay.Substring(0, fileToReplay.Length - 4) + ".exe";
            }

            var bgDownloadTasks = new List<Task>();
            if (fa1FileDownloadTask != null)
            {
                bgDownloadTasks.Add(fa1FileDownloadTask);
            }

            if (originalFileDownloadTask != null)
            {
                bgDownloadTasks.Add(originalFileDownloadTask);
            }

            // The download tasks are still returned when the file is missing, so the caller can
            // wait for downloads already started.
            if (!_fileSystem.File.Exists(fileToReplay))
            {
                _logManager.WriteWarning($"file '{fileToReplay}' does not exist, done.");
                return bgDownloadTasks;
            }

            Replay(flexAppOne, fileToReplay);
            return bgDownloadTasks;
        }

        [Log]
        protected virtual void ProcessLogoff(IList<FlexAppOne> flexAppOnes)
        {
            List<Task> tasks = new List<Task>();
            // Runs sequentially over a copy of the list, so the tasks list is filled by one thread
            // only.
            flexAppOnes.ToList().ForEach(flexAppOne => _moduleErrorHandler.Handle(Model.Module.FlexAppOnes,
                () =>
                {
                    var logoffTask = Logoff(flexAppOne);
                    if (logoffTask != null)
                    {
                        tasks.Add(logoffTask);
                    }
                }));

            _logManager.WriteDebug($"waiting for {tasks.Count} logoff tasks to finish");
            //wait for Logoff tasks
            var finished = Task.WaitAll(tasks.ToArray(), LogoffTaskTimeout + tasks.Count * 5 * 1000);
            _logManager.WriteDebug("all tasks " + (finished ? "" : "did not") + " finished in time");
        }

        [Log]
        protected virtual Task Logoff(FlexAppOne flexAppOne)
        {
            var flexAppIdentifierHash = _hashManager.HashString(flexAppOne.Path ?? "null");
            var mutexName = $"Global\\FlexAppOneModule-{flexAppIdentifierHash}";

            Task logoffTask = null;
            MutexUtil.MutexLock(mutexName, MutexTimeout, _logManager, () =>
            {
                logoffTask = LogoffInternal(flexAppOne);
            });

            return logoffTask;
        }

        [Log]
        protected virtual Task LogoffInternal(FlexAppOne flexAppOne)
        {
            _logManager.WriteDebug(flexAppOne);
            // Uses the logoff-aware filter check, not the plain Process used at logon.
            if (!_filterModule.ProcessTriggerLogoffAware(flexAppOne.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return null;
            }

            // Logoff reversal is skipped entirely on machines with the Remote Desktop Services
            // role installed.
            if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
            {
                _logManager.WriteDebug("IsRemoteDesktopServicesRoleInstalled == true, will not process");
                return null;
            }

            var cachePath = GetCachePath(flexAppOne);
            // Caches the configured path itself with true as the third argument, and the returned
            // download task is not awaited. It falls back to the configured path when nothing is
            // cached.
            var fileToReverse = _fileCache.Cache(flexAppOne.Path, cachePath, true, out var downloadTask) ?? flexAppOne.Path;
            // A ".fa1" name is swapped for the matching ".exe", since only the executable is run.
            if (fileToReverse.EndsWith(".fa1"))
            {
                fileToReverse = fileToReverse.Substring(0, fileToReverse.Length - 4) + ".exe";
            }

            if (!_fileSystem.File.Exists(fileToReverse))
            {
                _logManager.WriteWarning($"file '{fileToReverse}' does not exist, done.");
                return null;
            }

            return Reverse(flexAppOne, fileToReverse);
        }

        [Log(Args = true)]
        protected virtual void Replay(FlexAppOne flexAppOne, string file)
        {
            // The file must pass the container service's validation before it is executed.
            if (!ValidateFA1File(file))
            {
                _logManager.WriteWarning($"file '{file}' was not a valid flexapp one file, will not replay, done");
                return;
            }

            var argsList = this.BuildLogonArgs(flexAppOne);
            var args = string.Join(" ", argsList);
            // At logon WillRunAsync always returns true, so the process is started without this
            // method waiting on it.
            var runAsyncFlag = WillRunAsync(flexAppOne, true);
            var deelevate = WillDeelevate(flexAppOne, true);
            this.Run(file, args, deelevate, runAsyncFlag);
        }

        [Log(Args = true)]
        protected virtual Task Reverse(FlexAppOne flexAppOne, string file)
        {
            if (!ValidateFA1File(file))
            {
                _logManager.WriteWarning($"file '{file}' was not a valid flexapp one file, will not reverse, done");
                return null;
            }

            var argsList = this.BuildLogoffArgs(flexAppOne);
            var args = string.Join(" ", argsList);
            // The run happens on a thread-pool task that ProcessLogoff collects and waits on.
            // Inside it, WillRunAsync returns false, so Run takes a non-async branch within the
            // task.
            return Task.Run(() =>
            {
                var runAsyncFlag = WillRunAsync(flexAppOne, false);
                var deelevate = WillDeelevate(flexAppOne, false);
                this.Run(file, args, deelevate, runAsyncFlag);
            });
        }

        [Log]
        protected virtual List<string> BuildLogonArgs(FlexAppOne flexAppOne)
        {
            var args = new List<string>();
            args.Add("--ctl");
            // Queried once and cached; when the user is the same as the service, "--system" is
            // added here and WillDeelevate returns false.
            _isUserSameAsClientService ??= _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug($"{nameof(_isUserSameAsClientService)} : {_isUserSameAsClientService}");
            if (_isUserSameAsClientService  == true)
            {
                args.Add("--system");
            }
            if (flexAppOne.ClickToLayer)
            {
                args.Add("--skipactivation");
            }
            else
            {
                // Added as one list entry, but the later space join makes it two command-line
                // tokens.
                args.Add("--index 999");
            }

            if (!string.IsNullOrEmpty(flexAppOne.OtherCommandLineOptions))
            {
                // Splits on single spaces and drops empty entries, so "a  b" yields "a" and "b".
                var otherArgs = flexAppOne.OtherCommandLineOptions.Split(
                    new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var arg in otherArgs)
                {
                    args.Add(arg);
                }
            }

            if (flexAppOne.PersistLayerUpdates)
            {
                args.Add("--persist");
            }
            if (flexAppOne.Debug)
            {
                args.Add("--debug");
            }
            // Removes duplicates; for example, "--debug" in OtherCommandLineOptions with Debug set
            // appears only once.
            args = args.Distinct().ToList();
            return args;
        }

        [Log]
        protected virtual List<string> BuildLogoffArgs(FlexAppOne flexAppOne)
        {
            var args = new List<string>();
            args.Add("--stop");
            args.Add("--clean");
            _isUserSameAsClientService ??= _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug($"{nameof(_isUserSameAsClientService)} : {_isUserSameAsClientService}");
            if (_isUserSameAsClientService == true)
            {
                args.Add("--system");
            }
            if (flexAppOne.Debug)
            {
                args.Add("--debug");
            }
            args = args.Distinct().ToList();
            return args;
        }

        [Log]
        protected virtual string GetCachePath(FlexAppOne flexAppOne)
        {
            // Cloud paths are always cached locally, whatever Action is configured.
            var isCloudFile = _fileSystem.Path.IsCloud(flexAppOne.Path);
            if (flexAppOne.Action == FlexAppOneActionType.LocalCache || isCloudFile)
            {
                if (isCloudFile)
                {
                    _logManager.WriteDebug("path is a cloud path, will ignore specified action and treat as 'LocalCache'");
                }

                string cachePath;
                if (!string.IsNullOrEmpty(flexAppOne.LocalCachePathOverride))
                {
                    cachePath = flexAppOne.LocalCachePathOverride;
                }
                else
                {
                    cachePath = DefaultLocalCachePath;
                }
                // Expands variables such as %systemdrive% before the path is used.
                cachePath = Environment.ExpandEnvironmentVariables(cachePath);

                return cachePath;
            }

            // Null means no local cache, for items whose Action is not LocalCache and whose path
            // is not a cloud path.
            return null;
        }

        [Log]
        protected virtual void Run(string file, string args, bool deelevate, bool async)
        {
            // Four cases: deelevated async, deelevated sync, elevated async through the
            // command-line manager, or elevated run with output logged.
            if (deelevate)
            {
                if (async)
                    _triggerExeCommand.RunDeelevatedAsync(file, args, false);
                else
                    _triggerExeCommand.RunDeelevated(file, args);
            }
            else if (async)
            {
                _commandLineManager.RunAsync(file, args);
            }
            else
            {
                _commandLineManager.RunAndLogOutput(file, args);
            }
        }

        [Log]
        protected virtual bool WillDeelevate(FlexAppOne flexAppOne, bool logon)
        {
            // Depends only on the cached service-user comparison; the flexAppOne and logon
            // parameters do not change the result.
            _isUserSameAsClientService ??= _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug($"{nameof(_isUserSameAsClientService)} : {_isUserSameAsClientService}");
            if (_isUserSameAsClientService == false)
            {
                _logManager.WriteDebug($"{nameof(_isUserSameAsClientService)} is false, will run deelevated");
                return true;
            }

            return false;
        }

        [Log]
        protected virtual bool WillRunAsync(FlexAppOne flexAppOne, bool logon)
        {
            // Logon runs are asynchronous; logoff runs take the synchronous branch inside
            // Reverse's task.
            if (logon)
            {
                _logManager.WriteDebug("logon is true, will run as async process");
                return true;
            }
            else
            {
                return false;
            }
        }

        [Log]
        protected virtual bool ValidateFA1File(string file)
        {
            _logManager.WriteDebug($"file : {file}");
            try
            {
                // Any exception from validation counts as invalid, so Replay and Reverse skip the
                // file and do not fail.
                return _brisatecContainerService.ValidateFlexAppOneExe(file);
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
