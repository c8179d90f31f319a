/*
 * Attaches and detaches application packages stored as parent VHD files at user logon and logoff.
 * It creates a child VHD per package, either mounts it (singly or in bulk) or hands it to
 * just-in-time playback, and replays or reverses its contents. Logon and Logoff both start from
 * InitialPackageWork, which loads machine state into fields, filters the input, builds one Package
 * per listed package with all derived paths, and pulls cloud or cache-mode metadata local. Later
 * steps read and change those Package objects in place, and tuning strings become batch sizes and
 * waits that the shared ForEach helper runs sequentially, fully in parallel or in parallel
 * batches. In multi-user environments each package's work runs under a global mutex, and per-user
 * token files decide when the last user tears a package down.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using System.Diagnostics;


namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// Machine state and tuning live in instance fields filled by LoadMachineData; GetSessionLock,
    /// HardReverse and every ForEach caller read them, so InitialPackageWork must have run on the
    /// same instance before the logon or logoff steps.
    /// </summary>
    internal class FlexAppDiaModule_6_8_3 : IFlexAppDiaModule_6_8_3
    {
        #region constructor & fields

        /// <summary>
        /// Attempt count handed to Retry.Action for child creation, mounting and directory
        /// deletion.
        /// </summary>
        private const int MaxTries = 5;
        /// <summary>
        /// Pause in milliseconds handed to Retry.Action together with MaxTries.
        /// </summary>
        private const int SleepBetweenTriesInMs = 5000;

        private readonly IAppPaths _appPaths;
        private readonly AzureCredential _azureCredential;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly IFilterModule _filterModule;
        private readonly IFlexAppDiaSettings _flexAppDiaSettings;
        private readonly IFlexAppDiaShortcutManager _flexAppDiaShortcutManager;
        private readonly GoogleCredential _googleCredential;
        private readonly IHashManager _hashManager;
        private readonly ILogManager _logManager;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPhotonAgentService _photonAgentService;
        private readonly IPlayerExeCommand _playerExeCommand;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly IProuNetCmdService _prouNetCmdService;
        private readonly BrisaTec.Sys.Io.Cloud.AmazonS3.S3Configuration _s3Configuration;
        private readonly BrisaTec.Sys.Io.Cloud.AmazonS3.S3Credential _s3Credential;
        private readonly ISettingsManager _settingsManager;
        private readonly IShortcutCleanupExe _shortcutCleanupExe;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly IVhdExeCommandV3 _vhdExeCommandV3;
        private readonly ISecondaryPath _secondaryPath;
        private readonly IRegistryManager _registryManager;

        /// <summary>
        /// Filled by LoadPerformanceTuning; batch sizes feed ForEach (negative runs items one by
        /// one, 0 runs all in parallel, positive runs parallel batches), waits are milliseconds for
        /// Thread.Sleep, and the bulk values choose between per-package and bulk mount or replay.
        /// </summary>
        private int _diaCreateChildBatchSize;
        private int _diaCreateChildBatchWait;
        private int _diaCreateChildWaitAfter;
        private int _diaLogoffBatchSize;
        private int _diaLogoffBatchWait;
        private int _diaLogonBatchSize;
        private int _diaLogonBatchWait;
        private int _diaMountBatchSize;
        private int _diaMountBatchWait;
        private int _diaMountInBulk;
        private int _diaMountWaitAfter;
        private int _diaReplayBatchSize;
        private int _diaReplayBatchWait;
        private int _diaReplayInBulk;
        private int _diaReplayWaitAfter;
        private int _diaReverseBatchSize;
        private int _diaReverseBatchWait;
        private int _diaReverseWaitAfter;
        /// <summary>
        /// Captured by the LoadXxx methods and not refreshed afterwards; they steer starting the
        /// container service, mutex locking, session locking, icon copying and HardReverse.
        /// </summary>
        private bool _isClientServiceInstalled;
        private bool _isContainerServiceRunning;
        private bool _isMultiUserEnv;
        private bool _isPhotonAgentServiceInstalled;
        private bool _isUserSameAsClientService;
        /// <summary>
        /// Elapsed milliseconds of the last LogonDias, which LogonReport prints in seconds.
        /// </summary>
        private float _logonDiasTime;
        /// <summary>
        /// Stays -1 until LoadSessionId runs; afterwards it is the Windows session of this process,
        /// passed to the container service for shadows and JIT playback.
        /// </summary>
        private int _sessionId = -1;

        /// <summary>
        /// Step timings in milliseconds keyed by file or directory. Most additions come from
        /// parallel ForEach bodies and therefore lock the list itself; the lists are only appended
        /// to, so entries accumulate across calls on one instance.
        /// </summary>
        private List<Tuple<string, float>> _createChildTimes = new List<Tuple<string, float>>();
        private List<Tuple<string, float>> _mountTimes = new List<Tuple<string, float>>();
        private List<Tuple<string, float>> _replayTimes = new List<Tuple<string, float>>();

        /// <summary>
        /// Only stores the injected services; no work or validation happens until Logon or Logoff.
        /// </summary>
        public FlexAppDiaModule_6_8_3(
            ILogManager logManager,
            ICloudFileSystemReadOnly fileSystem,
            IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand,
            IVhdExeCommandV3 vhdExeCommandV3,
            IPlayerExeCommand playerExeCommand,
            IComputerInfo computerInfo,
            ISettingsManager settingsManager,
            IModuleErrorHandler moduleErrorHandler,
            ICommandLineManager commandLineManager,
            IAppPaths appPaths,
            IBrisatecContainerService brisatecContainerService,
            IHashManager hashManager,
            IProuNetClientService prouNetClientService,
            IFlexAppDiaShortcutManager flexAppDiaShortcutManager,
            IShortcutCleanupExe shortcutCleanupExe,
            IFlexAppDiaSettings flexAppDiaSettings,
            IPhotonAgentService photonAgentService,
            BrisaTec.Sys.Io.Cloud.AmazonS3.S3Credential s3Credential,
            BrisaTec.Sys.Io.Cloud.AmazonS3.S3Configuration s3Configuration,
            AzureCredential azureCredential,
            GoogleCredential googleCredential,
            IProuNetCmdService prouNetCmdService,
            ISecondaryPath secondaryPath,
            IRegistryManager registryManager)
        {
            _logManager = logManager;
            _fileSystem = fileSystem;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
            _vhdExeCommandV3 = vhdExeCommandV3;
            _playerExeCommand = playerExeCommand;
            _computerInfo = computerInfo;
            _settingsManager = settingsManager;
            _moduleErrorHandler = moduleErrorHandler;
            _commandLineManager = commandLineManager;
            _appPaths = appPaths;
            _brisatecContainerService = brisatecContainerService;
            _hashManager = hashManager;
            _prouNetClientService = prouNetClientService;
            _flexAppDiaShortcutManager = flexAppDiaShortcutManager;
            _shortcutCleanupExe = shortcutCleanupExe;
            _flexAppDiaSettings = flexAppDiaSettings;
            _photonAgentService = photonAgentService;
            _s3Credential = s3Credential;
            _s3Configuration = s3Configuration;
            _azureCredential = azureCredential;
            _googleCredential = googleCredential;
            _prouNetCmdService = prouNetCmdService;
            _secondaryPath = secondaryPath;
            _registryManager = registryManager;
        }

        #endregion

        #region IModule members

        /// <summary>
        /// Work happens only when at least one dia passes its filter. With AsyncModule set, the
        /// work runs here; otherwise LaunchModuleInSeparateAsyncProcess starts the client
        /// executable with /AsyncModule True, so that process takes this first branch. Shortcut
        /// cleanup runs at the end in every case, even when nothing was processed, unless the
        /// Photon agent service is installed.
        /// </summary>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {

                if (_settingsManager.AsyncModule)
                {

                    //when we launch in a separate process, we need to delete the ini to ensure we dont double process after the separate process lauches. 
                    if (_settingsManager.AsyncModule && File.Exists(_settingsManager.Ini)) File.Delete(_settingsManager.Ini);

                    // flexAppDias is passed by ref and replaced with the filtered list, so
                    // ManageShortcuts below sees only the dias kept by ProcessFilters.
                    List<Package> packages = InitialPackageWork(ref flexAppDias, iniFileNameAndPathHash);

                    // Because realLogoff is false, this cleanup skips HardReverse and keeps the
                    // shortcut manager's valid targets, unlike a real logoff.
                    if (!_isMultiUserEnv)
                    {
                        //this will cleanup unused vhds and shortcuts from potentially incomplete logonff events - other then userstore
                        LogoffDias(packages.Where(x => x.IsPackageAlreadyInstalled).ToList(), false);
                    }
                    else
                    {
                        _logManager.WriteDebug("_isMultiUserEnv==true, skipping prelogon logoff");
                    }
                    // LogonReport prints the timings LogonDias just recorded; ManageShortcuts
                    // rebuilds its own package list rather than reusing packages.
                    LogonDias(packages);
                    LogonReport();
                    ManageShortcuts(flexAppDias, iniFileNameAndPathHash);
                }

                else
                {
                    LaunchModuleInSeparateAsyncProcess();
                }
            }
            if (_photonAgentService.IsInstalled())
            {
                //no need to shortcut cleanup for photon$
                _logManager.WriteDebug("appstream detected, will not run shortcut cleanup");
            }
            else
            {
                _shortcutCleanupExe.RunAsync(true);
            }
        }

        /// <summary>
        /// Uses the same filtering and package gathering as Logon, then performs a real logoff:
        /// reverse, unmount, delete child data, possibly restart services, and clear valid shortcut
        /// targets. Unlike Logon, it never hands the work to a separate process.
        /// </summary>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                List<Package> packages = InitialPackageWork(ref flexAppDias, iniFileNameAndPathHash);
                LogoffDias(packages, true);
            }
        }

        /// <summary>
        /// Returns false for an empty list without touching the filter module, otherwise true as
        /// soon as one dia's filter evaluates true. ProcessFilters evaluates each filter again
        /// later, so every filter is processed twice per run.
        /// </summary>
        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
        {
            if (!flexAppDias.Any())
            {
                return false;
            }

            //if any of the methods have a truthy filterstate, do the processing 
            return flexAppDias.Any(x => _filterModule.Process(x.Filter));

        }

        #endregion

        /// <summary>
        /// The order matters. LoadMachineData fills the fields that later steps read,
        /// GatherPackages derives every path from the filtered dias, and GetCloudPackages then
        /// points cloud and cache-mode packages at local copies and loads their PackageXml, which
        /// CreateShadows needs.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> InitialPackageWork(ref IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            //loads data about the local machine that we need
            LoadMachineData();

            //perform filtering on the flexappdias
            flexAppDias = ProcessFilters(flexAppDias);

            //gather the data about the packages
            List<Package> packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);

            GetCloudPackages(packages);
            return packages;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void LogonDias(List<Package> packages)
        {
            // Returns before starting any service or creating folders when there is nothing to log
            // on.
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            //start service if not running
            if (!_isContainerServiceRunning) _brisatecContainerService.Start();

            HideOldRootMountDirs();

            //ensure mount directory is present
            CreateAndHideRootMountDir();



            // 3.) createshadows
            CreateShadows(packages);

            //this method changes the package items in place
            CalcuatePackagesUseJit(packages, true);

            //organize packages into buckets
            packages = SortPackages(packages);

            LogPackages(packages);

            // Multi-user logon always goes package by package, so each package can take its mutex
            // and get a user token. On a single-user machine JIT packages go one by one, and the
            // rest take the bulk path unless exactly one remains; an empty rest returns at once
            // inside LogonPackagesInBulk.
            if (_isMultiUserEnv)
                LogonPackages(packages);
            else
            {
                List<Package> useJitPackages = packages.Where(x => x.UseJitCalcuated).ToList();
                List<Package> notUseJitPackages = packages.Where(x => !x.UseJitCalcuated).ToList();

                LogonPackages(useJitPackages);
                if (notUseJitPackages.Count == 1)
                    LogonPackages(notUseJitPackages);
                else
                    LogonPackagesInBulk(notUseJitPackages);
            }

            // Validate is set to True in the JitCut config after every logon pass, whatever the
            // outcome for individual packages.
            SetJitCutConfig(_appPaths.JitCutExeConfig, true);

            stopwatch.Stop();
            // Stored in milliseconds; LogonReport divides by 1000.
            _logonDiasTime = stopwatch.ElapsedMilliseconds;
        }

        [Log]
        protected virtual void LogonPackages(List<Package> packages)
        {
            // With no DiaLogonTuning the batch size is -1, so packages are logged on one after
            // another.
            ForEach(_diaLogonBatchSize, _diaLogonBatchWait, packages, LogonPackage);
        }

        [Log]
        protected virtual void LogonPackage(Package package)
        {
            // The steps run in the order create, mount, replay. MountChildVhd does nothing for JIT
            // packages, and ReplayPackage picks JIT or directory replay. Any exception is logged
            // and swallowed, so one failing package does not stop the others. In multi-user mode
            // the whole sequence runs under the package's global mutex, so sessions do not create
            // or mount the same child at the same time.
            try
            {

                if (_isMultiUserEnv)
                    LockPackage(package, () =>
                    {
                        CreateChildVhd(package);
                        MountChildVhd(package);
                        ReplayPackage(package);
                        // Reached only if the three steps above did not throw, so a failed logon
                        // leaves no token for this user.
                        WriteUserToken(package);
                    });
                else
                {
                    CreateChildVhd(package);
                    MountChildVhd(package);
                    ReplayPackage(package);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
            }
        }

        [Log]
        protected virtual void LogonPackagesInBulk(List<Package> packages)
        {
            // Each later stage receives only the packages that survived the stage before: create,
            // then mount, then replay.
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            // 6.) create child vhds           
            List<Package> successfulPackages = CreateChildVhds(packages);

            //7.) mount child vhds            
            if (_diaMountInBulk > 1)
                successfulPackages = MountChildVhdsInBulk(successfulPackages);
            else
                successfulPackages = MountChildVhds(successfulPackages);

            //8.) playback
            if (_diaMountInBulk <= 1)
                ForEach(_diaReplayBatchSize, _diaReplayBatchWait, successfulPackages.Select(x => x.ChildMountDir).ToList(), ReplayDirectory);
            else if (_diaReplayInBulk == 1)
                ReplayPackagesInBulkFromRoot(successfulPackages);
            else
                ReplayPackagesInBulkFromSubDir(successfulPackages);

            //9.) any failed packages get rolled back, then playback
            List<Package> failedPackages = packages.Except(successfulPackages).ToList();
            // Except compares Package references, since Package defines no equality, which leaves
            // the packages that failed child creation or mounting. Example: of 5 packages, one
            // fails creation and one fails mounting, so 2 take this path.
            if (failedPackages.Count > 0)
            {
                _logManager.WriteWarning("some packages failed to playback, attempting to clean up...");
                // Failed packages are undone in logoff order: reverse their bulk directories, run
                // a full logoff with realLogoff true that removes the child VHD folder, delete the
                // bulk mount folders, then try each once more through the per-package LogonPackage
                // path.
                ReversePackagesInBulk(failedPackages);
                failedPackages.ForEach(package =>
                {
                    LogoffPackage(package, true);
                });
                DeleteBulkMountDirs(failedPackages);
                _logManager.WriteWarning("attempting one more time to playback failed packages...");
                failedPackages.ForEach(LogonPackage);
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void LogoffDias(List<Package> packages, bool realLogoff)
        {
            // Serves both the real logoff and, with realLogoff false, the pre-logon cleanup in
            // Logon.
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            //start service if not running
            if (!_isContainerServiceRunning) _brisatecContainerService.Start();

            //this method changes the package items in place
            CalcuatePackagesUseJit(packages, false);

            LogPackages(packages);

            // Bulk directories are reversed before the per-package logoff, so playback is undone
            // while the VHDs are still mounted; their folders are deleted only afterwards.
            ReversePackagesInBulk(packages);
            LogoffPackages(packages, realLogoff);
            DeleteBulkMountDirs(packages);

            HardReverse(realLogoff);

            //remove any valid targets in the shortcut file
            if (realLogoff)
                _flexAppDiaShortcutManager.RemoveValidTargets();
        }

        [Log]
        protected virtual void LogoffPackages(List<Package> packages, bool realLogoff)
        {
            // With no DiaLogoffTuning, packages are processed one after another.
            ForEach(_diaLogoffBatchSize, _diaLogoffBatchWait, packages, package =>
            {
                LogoffPackage(package, realLogoff);
            });
        }

        [Log]
        protected virtual void CleanupShadowedVhd(Package package)
        {
            // Removes the container service shadow for packages that GetCloudPackages redirected
            // to a local ParentVhdFile; share packages without cache mode have no shadow and are
            // left alone.
            if ((package.PackageType == PackageType.Cloud ||
                package.PackageType == PackageType.LwCloud ||
                package.UseCacheMode))
            {
                _brisatecContainerService.DeleteShadowVhd(package.ParentVhdFile);
            }
        }

        [Log]
        protected virtual void LogoffPackage(Package package, bool realLogoff)
        {
            // Each teardown step is wrapped in TryWarn, so a failure is logged and the next step
            // still runs. In multi-user mode this user's token is removed under the package mutex,
            // and the package is torn down only when no other *.token file remains. Example: with
            // three users logged on, the first two to log off leave it in place and the third
            // removes it.
            if (_isMultiUserEnv)
                LockPackage(package, () =>
                {
                    DeleteUserToken(package);
                    int usage = CountUserTokens(package);
                    if (usage > 0)
                    {
                        _logManager.WriteDebug($"package usage is {usage}, dont need to uninstall");
                    }
                    else
                    {
                        TryWarn(() => ReversePackage(package));
                        TryWarn(() => UnmountChildVhd(package));
                        TryWarn(() => DeleteChildVhd(package, realLogoff));
                        TryWarn(() => CleanupShadowedVhd(package));
                    }
                });
            else
            {
                TryWarn(() => ReversePackage(package));
                TryWarn(() => UnmountChildVhd(package));
                TryWarn(() => DeleteChildVhd(package, realLogoff));
                TryWarn(() => CleanupShadowedVhd(package));
            }

        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ManageShortcuts(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            // Builds a second package list, fetching cloud package.xml files when needed, and
            // registers every XML that deserializes with the shortcut manager as valid targets.
            // The debug log lists each display name with its link locations.
            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            List<PackageXml> packageXmls = GatherPackageXmls(flexAppDias, iniFileNameAndPathHash);
            if (packageXmls == null || packageXmls.Count == 0)
            {
                _logManager.WriteDebug("no package xmls, will not process");
                return;
            }

            _logManager.WriteDebug("package xmls:");
            packageXmls.ForEach(x =>
            {
                _logManager.WriteDebug("   " + x.DisplayName);
                x.Links?.ForEach(y =>
                {
                    _logManager.WriteDebug("      " + y.Location);
                });
            });

            _flexAppDiaShortcutManager.AddToValidTargets(packageXmls);
        }

        [Log]
        protected virtual IList<FlexAppDia> ProcessFilters(IList<FlexAppDia> flexAppDias)
        {

            // Returns a new list and leaves the input untouched. A dia is kept only if its filter
            // evaluates true and it has at least one package; the counter in the log messages
            // advances only for kept dias.
            var outFlexAppDias = new List<FlexAppDia>();

            int i = 0;
            foreach (var flexAppDia in flexAppDias)
            {
                if (!_filterModule.Process(flexAppDia.Filter))
                {
                    _logManager.WriteDebug($"Filter == false, will not process flexappdia {i}");
                    continue;
                }

                if (flexAppDia.FlexAppPackages == null || flexAppDia.FlexAppPackages.Count == 0)
                {
                    _logManager.WriteDebug($"no packages, will not process flexappdia {i}");
                    continue;
                }

                outFlexAppDias.Add(flexAppDia);
                i++;
            }

            return outFlexAppDias;
        }

        [Log]
        protected virtual void LogPackages(List<Package> packages)
        {
            packages.ForEach(_logManager.WriteDebug);
        }

        [Log]
        protected virtual List<Package> SortPackages(List<Package> packages)
        {
            // Only reorders; callers must use the returned list.
            return packages.OrderByDescending(x => x.UseJitCalcuated).ToList();
        }

        [Log]
        protected virtual void HideOldRootMountDirs()
        {
            // Hides and re-permissions each legacy mount root in FlexAppDiaTempOld that exists.
            // The loop runs through _moduleErrorHandler.Handle, tagged with the FlexAppDIA module.
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () =>
            {
                foreach (string folder in _appPaths.FlexAppDiaTempOld)
                {
                    if (Directory.Exists(folder))
                    {
                        HideAndSetDirectoryPermissions(folder);
                    }
                }
            });
        }

        [Log]
        protected virtual void CreateAndHideRootMountDir()
        {
            string mountRootDirectory = _appPaths.FlexAppDiaTemp;

            // Hiding and the permission rule are applied only when the directory is created here;
            // an existing root is left as it is.
            if (!Directory.Exists(mountRootDirectory))
            {
                _logManager.WriteDebug("creating mountRootDirectory=" + mountRootDirectory);
                Directory.CreateDirectory(mountRootDirectory);
                HideAndSetDirectoryPermissions(mountRootDirectory);
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void LoadMachineData()
        {
            // Each call overwrites all machine flags, the session id and every tuning field.
            LoadIsMultiUserEnv();
            LoadClientServiceData();
            LoadSessionId();
            LoadPerformanceTuning();
            LoadIsContainerServiceRunning();
            LoadIsPhotonAgentServiceInstalled();
        }

        [Log]
        protected virtual void LoadIsMultiUserEnv()
        {
            // Multi-user means the Remote Desktop Services role is installed, which turns on mutex
            // locking, user tokens and session locking.
            _isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug($"_isMultiUserEnv={_isMultiUserEnv}");
        }

        [Log]
        protected virtual void LoadClientServiceData()
        {
            _isClientServiceInstalled = _prouNetClientService.IsInstalled();
            _isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug($"_isClientServiceInstalled={_isClientServiceInstalled}");
            _logManager.WriteDebug($"_isUserSameAsClientService={_isUserSameAsClientService}");
        }

        [Log]
        protected virtual void LoadSessionId()
        {
            // This is the session of the current process, so a process started in another session
            // reports that session instead.
            _sessionId = Process.GetCurrentProcess().SessionId;
            _logManager.WriteDebug($"_sessionId={_sessionId}");
        }

        [Log]
        protected virtual void LoadIsContainerServiceRunning()
        {
            _isContainerServiceRunning = _brisatecContainerService.IsRunning();
            _logManager.WriteDebug($"_isContainerServiceRunning={_isContainerServiceRunning}");
        }

        [Log]
        protected virtual void LoadIsPhotonAgentServiceInstalled()
        {
            _isPhotonAgentServiceInstalled = _photonAgentService.IsInstalled();
            _logManager.WriteDebug($"_isPhotonAgentServiceInstalled={_isPhotonAgentServiceInstalled}");
        }

        [Log]
        protected virtual void LoadPerformanceTuning()
        {
            // TranslateTuning leaves -9999 for any missing or unparsable key, and values below -1
            // are then replaced by defaults, while -1 and above are kept. Example: DiaMountTuning
            // "bulk=4;batchsize=0" gives bulk 4, batch size 0 (one Parallel.ForEach over all),
            // wait 0 and wait-after 0. An empty string gives bulk 10 and batch size -1, which
            // ForEach runs one at a time.
            var DiaCreateChildTuning = _flexAppDiaSettings.DiaCreateChildTuning;
            var DiaMountTuning = _flexAppDiaSettings.DiaMountTuning;
            var DiaReplayTuning = _flexAppDiaSettings.DiaReplayTuning;
            var DiaReverseTuning = _flexAppDiaSettings.DiaReverseTuning;
            var DiaLogonTuning = _flexAppDiaSettings.DiaLogonTuning;
            var DiaLogoffTuning = _flexAppDiaSettings.DiaLogoffTuning;

            TranslateTuning(DiaCreateChildTuning, out _, out _diaCreateChildBatchSize, out _diaCreateChildBatchWait, out _diaCreateChildWaitAfter);
            // A batch size of -1 reaches ForEach's negative branch, a plain foreach over the
            // items.
            if (_diaCreateChildBatchSize < -1) _diaCreateChildBatchSize = -1;// force ParallelFor.Foreach
            if (_diaCreateChildBatchWait < -1) _diaCreateChildBatchWait = 0;
            if (_diaCreateChildWaitAfter < -1) _diaCreateChildWaitAfter = 0;
            _logManager.WriteDebug($"DiaCreateChildTuning={DiaCreateChildTuning}");
            _logManager.WriteDebug($"batchsize={_diaCreateChildBatchSize}, batchwait={_diaCreateChildBatchWait}, waitafter={_diaCreateChildWaitAfter}");

            TranslateTuning(DiaMountTuning, out _diaMountInBulk, out _diaMountBatchSize, out _diaMountBatchWait, out _diaMountWaitAfter);
            // Bulk defaults to 10 child VHDs per mount call when the key is absent.
            if (_diaMountInBulk < -1) _diaMountInBulk = 10; //force mount in bulk.
            if (_diaMountBatchSize < -1) _diaMountBatchSize = -1; // force ParallelFor.Foreach
            if (_diaMountBatchWait < -1) _diaMountBatchWait = 0;
            if (_diaMountWaitAfter < -1) _diaMountWaitAfter = 0;
            _logManager.WriteDebug($"DiaMountTuning={DiaMountTuning}");
            _logManager.WriteDebug($"bulk={_diaMountInBulk}, batchsize={_diaMountBatchSize}, batchwait={_diaMountBatchWait}, waitafter={_diaMountWaitAfter}");

            TranslateTuning(DiaReplayTuning, out _diaReplayInBulk, out _diaReplayBatchSize, out _diaReplayBatchWait, out _diaReplayWaitAfter);
            // Replay bulk 0 selects subfolder replay whenever mounting is done in bulk; only 1
            // selects root replay.
            if (_diaReplayInBulk < -1) _diaReplayInBulk = 0;  //default to sequential
            if (_diaReplayBatchSize < -1) _diaReplayBatchSize = -1;  // force ParallelFor.Foreach
            if (_diaReplayBatchWait < -1) _diaReplayBatchWait = 0;
            if (_diaReplayWaitAfter < -1) _diaReplayWaitAfter = 0;
            _logManager.WriteDebug($"DiaReplayTuning={DiaReplayTuning}");
            _logManager.WriteDebug($"bulk={_diaReplayInBulk}, batchsize={_diaReplayBatchSize}, batchwait={_diaReplayBatchWait}, waitafter={_diaReplayWaitAfter}");

            TranslateTuning(DiaReverseTuning, out _, out _diaReverseBatchSize, out _diaReverseBatchWait, out _diaReverseWaitAfter);
            if (_diaReverseBatchSize < -1) _diaReverseBatchSize = -1; // force ParallelFor.Foreach
            if (_diaReverseBatchWait < -1) _diaReverseBatchWait = 0;
            if (_diaReverseWaitAfter < -1) _diaReverseWaitAfter = 0;
            _logManager.WriteDebug($"DiaReverseTuning={DiaReverseTuning}");
            _logManager.WriteDebug($"batchsize={_diaReverseBatchSize}, batchwait={_diaReverseBatchWait}, waitafter={_diaReverseWaitAfter}");

            // Logon and logoff tuning use only the batch size and batch wait; their bulk and
            // wait-after values are discarded.
            TranslateTuning(DiaLogonTuning, out _, out _diaLogonBatchSize, out _diaLogonBatchWait, out _);
            if (_diaLogonBatchSize < -1) _diaLogonBatchSize = -1; // force ParallelFor.Foreach
            if (_diaLogonBatchWait < -1) _diaLogonBatchWait = 0;
            _logManager.WriteDebug($"DiaLogonTuning={DiaLogonTuning}");
            _logManager.WriteDebug($"batchsize={_diaLogonBatchSize}, batchwait={_diaLogonBatchWait}");

            TranslateTuning(DiaLogoffTuning, out _, out _diaLogoffBatchSize, out _diaLogoffBatchWait, out _);
            if (_diaLogoffBatchSize < -1) _diaLogoffBatchSize = -1; // force ParallelFor.Foreach
            if (_diaLogoffBatchWait < -1) _diaLogoffBatchWait = 0;

            _logManager.WriteDebug($"DiaLogoffTuning={DiaLogoffTuning}");
            _logManager.WriteDebug($"batchsize={_diaLogoffBatchSize}, batchwait={_diaLogoffBatchWait}");
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> GatherPackages(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            // Produces one Package per listed package, in dia order, deriving every path from the
            // package's VhdPath and VhdName. Example: VhdPath \\srv\apps with VhdName Office.vhdx
            // gives ParentVhdFile \\srv\apps\Office.vhdx, Office.package.xml and
            // Office.package.ico beside it, and child-Office.vhd in a child folder named by the
            // hash of the parent path.
            var packages = new List<Package>();

            int diaPosition = 0;

            // The current user's SID string names this user's token file, so every user of a
            // package has a distinct token in the shared child folder.
            string currentUserSid = new NTAccount(WindowsIdentity.GetCurrent().Name).Translate(typeof(SecurityIdentifier)).ToString();

            foreach (FlexAppDia flexAppDia in flexAppDias)
            {
                foreach (FlexAppDiasToFlexAppPackages flexAppPackage in flexAppDia.FlexAppPackages)
                {
                    var package = new Package();
                    string packageNameNoExtension = Path.GetFileNameWithoutExtension(flexAppPackage.FlexAppPackage.VhdName);

                    package.ParentVhdFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath,
                        flexAppPackage.FlexAppPackage.VhdName);
                    package.RemoteParentVhdFile = package.ParentVhdFile;
                    package.PackageXmlFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath,
                        packageNameNoExtension + ".package.xml");
                    package.PackageIcoFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath,
                        packageNameNoExtension + ".package.ico");

                    //get secondary path access if not avaialble
                    package.ParentVhdFile = _secondaryPath.GetAccessibleFile(package.ParentVhdFile, "ParentVhdFile");
                    package.PackageXmlFile = _secondaryPath.GetAccessibleFile(package.PackageXmlFile, "PackageXmlFile");
                    package.PackageIcoFile = _secondaryPath.GetAccessibleFile(package.PackageIcoFile, "PackageIcoFile");

                    package.ParentVhdFileNameMd5 = _hashManager.HashString(package.ParentVhdFile);
                    package.ChildVhdDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder,
                        package.ParentVhdFileNameMd5);
                    package.ChildVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                        "child-" + packageNameNoExtension + ".vhd");
                    package.UserTokenFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                        currentUserSid + ".token");
                    package.LocalPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                        packageNameNoExtension + ".package.ico");
                    package.UseJitRaw = flexAppPackage.UseJit;
                    package.UseJitCalcuated = false;
                    package.PackageXml = null;
                    package.UseCacheMode = flexAppPackage.FlexAppPackage.UseCacheMode;

                    package.ChildMountDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, package.ParentVhdFileNameMd5);
                    package.BulkMountDir = _fileSystem.Path.Combine(
                        _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, iniFileNameAndPathHash), diaPosition.ToString());
                    package.PackageType = (PackageType)flexAppPackage.FlexAppPackage.PackageType;
                    package.IsPackageAlreadyInstalled = Directory.Exists(package.ChildMountDir) || Directory.Exists(package.BulkMountDir);
                    packages.Add(package);
                }

                // Incremented once per dia, not once per package.
                diaPosition++;
            }

            return packages;
        }


        [Log(Level = MessageLevel.Info)]
        protected virtual void GetCloudPackageXmls(List<Package> packages)
        {
            // Used only by the shortcut path. For cloud packages it points PackageXmlFile at a
            // copy in ChildVhdDir, downloading the file first when that copy is absent. Errors are
            // logged per package and the loop moves on.
            foreach (var package in packages)
            {
                try
                {
                    if (_fileSystem.Path.IsCloud(package.ParentVhdFile))
                    {
                        _logManager.WriteDebug("GetCloudPackageXmlsL: Cloud package type detected; vhd path : " + package.ParentVhdFile);
                        string local_packageXml = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));

                        if (File.Exists(local_packageXml))
                        {
                            _logManager.WriteDebug("GetCloudPackageXmls: file already exists locally; nothing to download from the cloud.");
                            // change the path of the packagexml file to use a locally cached one
                            package.PackageXmlFile = local_packageXml;
                            continue;
                        }
                        package.PackageXmlFile = PathUtil.FixCloudPathIdentifier(package.PackageXmlFile);
                        DownloadRemoteFile(local_packageXml, package.PackageXmlFile);
                        package.PackageXmlFile = local_packageXml;
                    }

                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("GetCloudPackageXmls: Error with " + package.ParentVhdFile + ": " + ex.GetType().Name + " " + ex.Message + ", will not gather cloud xml");
                }
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void GetCloudPackages(List<Package> packages)
        {
            // For cloud and cache-mode packages it copies package.xml and the icon into
            // ChildVhdDir when they are not already there, then rewrites ParentVhdFile,
            // PackageXmlFile and PackageIcoFile to paths in that folder. PackageXml is loaded when
            // the local XML exists, and other packages are untouched. There is no try/catch here,
            // so a download exception propagates out of InitialPackageWork.
            foreach (var package in packages)
            {
                if (_fileSystem.Path.IsCloud(package.ParentVhdFile))
                {
                    _logManager.WriteDebug($"Cloud package type ({package.PackageType}) detected; vhd path : {package.ParentVhdFile}");

                    //make vhd packageXml local path 
                    string local_packageXml = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    //download the package xml if not exists
                    if (!File.Exists(local_packageXml))
                    {
                        DownloadRemoteFile(local_packageXml, package.PackageXmlFile);
                    }
                    //download the package ico if not exists
                    string local_packageico = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    if (!File.Exists(local_packageico))
                    {
                        DownloadRemoteFile(local_packageico, package.PackageIcoFile);
                    }

                    //make vhd parent vhd local file path
                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = local_packageXml;
                    package.PackageIcoFile = local_packageico;

                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning("Could not locate a valid local PackageXml file (" + package.PackageXmlFile + ")");
                    }
                    else if (package.PackageXml == null)
                    {
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                    }

                }
                else if (package.UseCacheMode)
                {
                    // Cache-mode downloads pass checkSecondaryLocation false, so only the listed
                    // path is tried.
                    _logManager.WriteDebug("Cache Mode detected; vhd path : " + package.ParentVhdFile);

                    //make vhd packageXml local path 
                    string local_packageXml = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    //download the package xml if not exists
                    if (!File.Exists(local_packageXml))
                    {
                        DownloadRemoteFile(local_packageXml, package.PackageXmlFile, false);
                    }
                    //download the package ico if not exists
                    string local_packageico = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    if (!File.Exists(local_packageico))
                    {
                        DownloadRemoteFile(local_packageico, package.PackageIcoFile, false);
                    }

                    //make vhd parent vhd local file path
                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = local_packageXml;
                    package.PackageIcoFile = local_packageico;

                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning("Could not locate a valid local PackageXml file [cache mode] (" + package.PackageXmlFile + ")");
                    }
                    else if (package.PackageXml == null)
                    {
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                    }

                }
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void CreateShadows(List<Package> packages)
        {
            // Asks the container service for a local shadow at ParentVhdFile for each cloud or
            // cache-mode package. Cloud status comes from RemoteParentVhdFile because
            // ParentVhdFile is already local by now. A package is skipped when PackageXml is
            // missing, since the shadow needs its DateModified, or when the local file already
            // exists.
            foreach (var package in packages)
            {
                if (_fileSystem.Path.IsCloud(package.RemoteParentVhdFile))
                {
                    _logManager.WriteDebug("IsCloud : true for package '" + package.ParentVhdFile + "'");
                    if (package.PackageXml == null)
                    {
                        _logManager.WriteWarning("no package xml means no shadow will be created!!!, skipping");
                    }
                    else if (File.Exists(package.ParentVhdFile))
                    {
                        _logManager.WriteDebug("?shadow? vhd file '" + package.ParentVhdFile + "' already exists, skipping");
                    }
                    else
                    {
                        // Cloud paths reach CreateShadowForDisk with forward slashes.
                        string remoteVhdPath = package.RemoteParentVhdFile.Replace("\\", "/");
                        CreateShadowForDisk(remoteVhdPath, package);
                    }
                }
                else if (package.UseCacheMode)
                {
                    _logManager.WriteDebug("UseCacheMode : true for package '" + package.ParentVhdFile + "'");
                    if (package.PackageXml == null)
                    {
                        _logManager.WriteWarning("no package xml means no shadow will be created!!!, skipping");
                    }
                    else if (File.Exists(package.ParentVhdFile))
                    {
                        _logManager.WriteDebug("?shadow? vhd file '" + package.ParentVhdFile + "' already exists, skipping");
                    }
                    else
                    {
                        // A cache-mode shadow of a share uses the cifs kind with empty credential
                        // arguments, the remote path as source and the local ParentVhdFile as
                        // destination.
                        _brisatecContainerService.CreateShadowVhd("", "", "", "", package.RemoteParentVhdFile, "cifs", package.ParentVhdFile, _sessionId, package.PackageXml.DateModified);
                    }
                }
                else
                {
                    _logManager.WriteDebug("UseCacheMode : false && IsCloud : false, so no shadow will be created.");
                }
            }
        }

        [Log(Args = true)]
        protected virtual void DownloadRemoteFile(string localFilePath, string filePathFromPackage, bool checkSecondaryLocation = true)
        {
            // Downloads from the first location that exists: the given path, or else, when
            // checkSecondaryLocation is true, each path from _secondaryPath.Get in the order
            // returned. An exception from an Exists call counts as not found. When nothing is
            // found, nothing is downloaded and no error is raised, so callers must check the local
            // file afterwards; Download errors themselves are not caught here.
            bool remoteFileExists = false;
            try
            {
                remoteFileExists = _fileSystem.File.Exists(filePathFromPackage);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + filePathFromPackage + " failed: check credentials.");
            }
            _logManager.WriteDebug("remoteFileExists : " + remoteFileExists);

            if (remoteFileExists)
            {
                _logManager.WriteDebug("File exists remotely: downloading now");
                _fileSystem.File.Download(filePathFromPackage, localFilePath, true);
            }
            else
            {
                if (checkSecondaryLocation)
                {
                    _logManager.WriteDebug("Target file " + filePathFromPackage + " not found.  Attempting secondary paths");
                    List<string> secondaryTargetLocationsToCheck = _secondaryPath.Get(filePathFromPackage);
                    if (secondaryTargetLocationsToCheck != null && secondaryTargetLocationsToCheck.Count > 0)
                    {
                        foreach (string newTargetPath in secondaryTargetLocationsToCheck)
                        {
                            _logManager.WriteDebug("Attempting to find target file at secondary path " + newTargetPath);
                            bool doesNewPathExist = false;
                            try
                            {
                                doesNewPathExist = _fileSystem.File.Exists(newTargetPath);
                            }
                            catch
                            {
                                _logManager.WriteDebug("Calling Exists for " + newTargetPath + " failed: check credentials.");
                            }
                            if (doesNewPathExist)
                            {
                                _logManager.WriteDebug("Target file found at secondary path " + newTargetPath);
                                _fileSystem.File.Download(newTargetPath, localFilePath, true);
                                //file now exists locally and does not need to be downloaded
                                break;
                            }
                        }
                    }
                    else
                    {

                        _logManager.WriteDebug("There are no secondary paths available to search.");
                    }
                    _logManager.WriteDebug("Finished looking for target file " + filePathFromPackage + " using secondary paths");

                }
                else
                {
                    _logManager.WriteDebug("Target file " + filePathFromPackage + " not found.");
                }
            }
        }

        [Log]
        protected virtual void CreateShadowForDisk(string remoteVhdPath, Package package)
        {
            string parsedKey;
            bool existingShadow = false;
            // Existing shadows are fetched for every call, and a shadow counts as existing only
            // when both its local path and its parsed remote key match.
            var diskShadows = _brisatecContainerService.GetShadowedVhds();

            if (diskShadows.Count > 0)
            {
                string region;
                string bucket;
                _fileSystem.Path.Parse(remoteVhdPath, out bucket, out region, out parsedKey);
                if (diskShadows.Any(existing =>
                    existing.LocalPath == package.ParentVhdFile && existing.RemotePath == parsedKey))
                {
                    existingShadow = true;
                }
            }

            if (existingShadow)
            {
                _logManager.WriteDebug("Found existing shadow for " + package.ParentVhdFile +
                                       "; Will not create a new shadow.");
                return;
            }

            // With secondary locations, a composite shadow lists existing sources in this order:
            // the primary if it exists, then the existing secondaries in order, and the primary
            // appended last if it was missing. Example: with the primary missing, A and B existing
            // and C missing, the order is A, B, primary.
            List<string> secondaryTargetLocationsToCheck = _secondaryPath.Get(remoteVhdPath);
            DiskShadow diskShadow;
            if (secondaryTargetLocationsToCheck != null && secondaryTargetLocationsToCheck.Count > 0)
            {
                _logManager.WriteDebug("Creating a list of secondary path information...");
                //Setup Composite Disk Shadow JSON Fields
                diskShadow = new DiskShadow {Kind = "Composite", LocalPath = package.ParentVhdFile};

                bool primaryBackingExists = false;
                // The primary backing carries the local path; secondaries get an empty local path
                // because the composite holds LocalPath itself.
                var primaryBacking = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
                bool primaryBackingExistsCheck = false;
                try
                {
                    primaryBackingExistsCheck = _fileSystem.File.Exists(remoteVhdPath);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + remoteVhdPath + " failed: check credentials.");
                }
                if (primaryBackingExistsCheck)
                {
                    _logManager.WriteDebug("Primary Backing exists at " + remoteVhdPath);
                    diskShadow.BackingList.Add(primaryBacking);
                    primaryBackingExists = true;
                }

                bool firstPathAdded = primaryBackingExists;

                //Add Backing Object for each Secondary Path
                foreach (var secondaryTargetLocationToCheck in secondaryTargetLocationsToCheck)
                {
                    var secondaryBacking = CreateDiskShadowData(secondaryTargetLocationToCheck, string.Empty, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);

                    _logManager.WriteDebug("Secondary path -" + secondaryTargetLocationToCheck + " for " + package.ParentVhdFile + " getting added...");
                    if (secondaryBacking != null)
                    {
                        _logManager.WriteDebug("Shadow data successfully created for " + secondaryBacking.RemotePath);
                        bool secondaryPathExists = false;
                        try
                        {
                            secondaryPathExists = _fileSystem.File.Exists(secondaryTargetLocationToCheck);
                        }
                        catch
                        {
                            _logManager.WriteDebug("Calling Exists for " + secondaryTargetLocationToCheck + " failed: check credentials.");
                        }
                        if (secondaryPathExists)
                        {
                            if (!firstPathAdded)
                            {
                                _logManager.WriteDebug("Adding Secondary backing (" + secondaryTargetLocationToCheck + ") as first choice due to missing primary backing");
                                firstPathAdded = true;
                                diskShadow.BackingList.Insert(0, secondaryBacking);
                            }
                            else
                            {
                                diskShadow.BackingList.Add(secondaryBacking);
                            }
                        }

                    }
                }

                // A primary that could not be found is still kept, as the last backing.
                if (!primaryBackingExists)
                {
                    diskShadow.BackingList.Add(primaryBacking);
                }

            }
            else
            {
                //Single disk shadow (no secondary locations to check)
                diskShadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
            }

            _brisatecContainerService.CreateShadowVhd(diskShadow, _sessionId);
        }

        /// <summary>
        /// Fills the provider-specific fields the container service needs. S3 gets access keys and
        /// kind s3, Azure a connection string and kind azureBlob, Google the base64 credential JSON
        /// and kind googlecloud, and a non-cloud path kind cifs. LastModifiedTicks is the package's
        /// DateModified in UTC ticks, and the region comes from Directory.GetRegion rather than
        /// from Parse.
        /// </summary>
        private DiskShadow CreateDiskShadowData(string pathToShadow, string localPath, DateTime lastModified, bool isLwCloud = false)
        {
            string bucket;
            string region;
            string key;
            _fileSystem.Path.Parse(pathToShadow, out region, out bucket, out key);
            var actualRegion = _fileSystem.Directory.GetRegion(pathToShadow);
            var diskShadow = new DiskShadow
            {
                Region = actualRegion,
                RemotePath = key,
                LocalPath = localPath,
                LastModifiedTicks = lastModified.ToUniversalTime().Ticks,
            };

            if (_fileSystem.Path.IsS3(pathToShadow))
            {
                // LwCloud packages use the LwCloud app credentials instead of the configured S3
                // credential.
                if (isLwCloud)
                {
                    diskShadow.AwsAccessKey = LwCloud.AppCredentials.AccessKey;
                    diskShadow.AwsSecretKey = LwCloud.AppCredentials.SecretKey;
                }
                else
                {
                    diskShadow.AwsAccessKey = _s3Credential.AccessKey;
                    diskShadow.AwsSecretKey = _s3Credential.SecretKey;
                }

                diskShadow.Kind = "s3";
                diskShadow.BucketName = bucket;
            }
            else if (_fileSystem.Path.IsAzure(pathToShadow))
            {
                diskShadow.AzureCredential =
                    $"DefaultEndpointsProtocol=https;AccountName={_azureCredential.AccountName};AccountKey={_azureCredential.AccountKey}";
                diskShadow.Kind = "azureBlob";
                diskShadow.AzureBlobContainerName = bucket;
            }
            else if (_fileSystem.Path.IsGoogle(pathToShadow))
            {
                //Google credential json is stored as a string with line breaks.  Need to convert these to a base64 encode
                string googleCredentialStringSansLineBreaks =
                    System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_googleCredential.CredentialsJson));
                diskShadow.GoogleCredentialJson = googleCredentialStringSansLineBreaks;
                diskShadow.Kind = "googlecloud";
                diskShadow.BucketName = bucket;
            }
            else if (!_fileSystem.Path.IsCloud(pathToShadow))
                diskShadow.Kind = "cifs";

            return diskShadow;
        }

        [Log]
        protected virtual void CalcuatePackagesUseJit(List<Package> packages, bool logon)
        {
            // Sets UseJitCalcuated, with a reason in UseJitDebugMessage, for each package; the
            // first failing rule decides. The rules, in order, are: UseJit off; package.xml
            // missing locally; at logon, a child mount folder with any file or subfolder; and an
            // XML without links. A JIT package ends with PackageXml loaded from the file, and any
            // exception disables JIT for that package only.
            foreach (var package in packages)
            {
                try
                {
                    if (!package.UseJitRaw)
                    {
                        package.UseJitDebugMessage = "UseJit == false, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    if (!File.Exists(package.PackageXmlFile))
                    {
                        package.UseJitDebugMessage = "package.xml does not exist, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    if (logon && Directory.Exists(package.ChildMountDir))
                    {
                        bool directoryBlankExceptHiddenFiles;
                        try
                        {
                            directoryBlankExceptHiddenFiles = Directory.GetFiles(package.ChildMountDir).Length == 0 &&
                                                              Directory.GetDirectories(package.ChildMountDir).Length == 0;
                        }
                        catch
                        {
                            // A folder that cannot be listed counts as not empty, which disables
                            // JIT.
                            directoryBlankExceptHiddenFiles = false;
                        }
                        if (!directoryBlankExceptHiddenFiles)
                        {
                            //check directory hidden files.
                            package.UseJitDebugMessage = "child mount directory is not empty, will not use jit";
                            package.UseJitCalcuated = false;
                            continue;
                        }
                    }

                    package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                    // The links are what JitPlayback and ReverseJitPlayback receive; without any
                    // there is nothing for them to play.
                    if (package.PackageXml.Links == null || package.PackageXml.Links.Count < 1)
                    {
                        package.UseJitDebugMessage = "package.xml contains no link data, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    //we can finally use jit!!!
                    package.UseJitCalcuated = true;
                }
                catch (Exception ex)
                {
                    var errorMessage = "CalcuatePackagesUseJit Error with " + package.PackageXmlFile + ": " + ex.GetType().Name + " " +
                                     ex.Message + ", will not use jit";
                    _logManager.WriteWarning(errorMessage);
                    package.UseJitDebugMessage = errorMessage;
                    package.UseJitCalcuated = false;
                }
            }
        }

        [Log]
        protected virtual List<PackageXml> GatherPackageXmls(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            // Deserializes every package.xml it can reach; unreadable ones are logged and left
            // out, so the result can be shorter than the package list.
            List<Package> packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            GetCloudPackageXmls(packages);

            var packageXmls = new List<PackageXml>();
            foreach (Package package in packages)
            {
                try
                {
                    packageXmls.Add(PackageXmlSerializer.Deserialize(package.PackageXmlFile));
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("GatherPackageXmls Error with " + package.PackageXmlFile + ": " +
                                             ex.GetType().Name + " " + ex.Message + ", will not gather xml");
                }
            }
            return packageXmls;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ReplayPackage(Package package)
        {
            // JIT packages go to the container service's JitPlayback, and the rest replay
            // ChildMountDir with the player. A JIT package whose playback still fails after its
            // retries is switched to non-JIT and mounted first, because it was never mounted, then
            // replayed from the directory.
            if (package.UseJitCalcuated)
            {
                var sessionid = _sessionId;
                // A session id of -1 is sent when GetSessionLock is false, that is on a
                // single-user machine or when this user is the client service's user.
                if (!GetSessionLock()) sessionid = -1;

                var finalPackageIcoFile = package.PackageIcoFile;
                bool packageIcoDoesExist = false;
                try
                {
                    packageIcoDoesExist = _fileSystem.File.Exists(package.PackageIcoFile);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + package.PackageIcoFile + " failed: check credentials.");
                }
                if (_isPhotonAgentServiceInstalled && packageIcoDoesExist)
                {
                    //photonagent gets confused when a dia mount in another user's directory is present..... 
                    //when photonagent is detected, we copy the .ico file to pu temp for that reason.
                    _logManager.WriteDebug("photonagent detected, determining whether or not to copy ico file local");
                    _logManager.WriteDebug("package.PackageIcoFile      : " + package.PackageIcoFile);
                    _logManager.WriteDebug("package.LocalPackageIcoFile : " + package.LocalPackageIcoFile);
                    // Equal paths, ignoring case, mean the icon already points into ChildVhdDir,
                    // so no copy is made.
                    if (package.PackageIcoFile != null && package.PackageIcoFile.Equals(package.LocalPackageIcoFile, StringComparison.OrdinalIgnoreCase))
                    {
                        _logManager.WriteDebug("photonagent detected, but ico file is already local, no need to copy");

                    }
                    else
                    {
                        _logManager.WriteDebug("photonagent detected, copying ico file local");
                        _fileSystem.File.Copy(package.PackageIcoFile, package.LocalPackageIcoFile, true);
                        finalPackageIcoFile = package.LocalPackageIcoFile;
                    }
                }
                // Without a reachable icon, the running executable's path is passed in its place.
                if (!packageIcoDoesExist)
                {
                    var exePath = Process.GetCurrentProcess().MainModule.FileName;
                    _logManager.WriteWarning("could not find package ico file, passing default as " + exePath);
                    finalPackageIcoFile = exePath;
                }
                try
                {
                    // Up to 10 attempts, with a wait of 4000 ms plus a random 1 to 1999 ms, so
                    // 4.001 to 5.999 s; the random part is drawn once for all attempts.
                    Retry.Action(_logManager, 10, 4000 + new Random().Next(1, 2000), true,
                        () =>
                        {
                            _brisatecContainerService.JitPlayback(package.PackageXml.Links, package.PackageXmlFile,
                                package.ChildMountDir, package.ChildVhdFile, finalPackageIcoFile, sessionid, -1);
                        }
                        );
                }
                catch
                {
                    _logManager.WriteWarning("jitplayback threw an error, will attempt regular playback");
                    package.UseJitCalcuated = false;
                    MountChildVhd(package);
                    ReplayDirectory(package.ChildMountDir);
                }
            }
            else
            {
                ReplayDirectory(package.ChildMountDir);
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ReversePackage(Package package)
        {
            // JIT packages first call ReverseJitPlayback, and only a WebException is swallowed.
            // Any other exception reaches the caller's TryWarn and skips the directory reverse.
            // ReverseDirectory otherwise runs for every package and does nothing when the mount
            // folder is absent.
            if (package.UseJitCalcuated)
            {
                try
                {
                    _brisatecContainerService.ReverseJitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir, package.ChildVhdFile, package.PackageIcoFile);
                }
                catch (WebException wex)
                {
                    _logManager.WriteDebug("ReverseJitPlayback exception " + wex.GetType().Name + " " + wex.Message);
                }
            }

            ReverseDirectory(package.ChildMountDir);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ReplayPackagesInBulkFromRoot(List<Package> packages)
        {
            // Each distinct bulk root is replayed once, so all packages of a dia that share one
            // BulkMountDir cost a single player call.
            var directories = packages.Select(x => x.BulkMountDir).Distinct().ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, directories, ReplayDirectory);

            if (_diaReplayWaitAfter > 0)
                Thread.Sleep(_diaReplayWaitAfter);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ReplayPackagesInBulkFromSubDir(List<Package> packages)
        {
            // Replays each visible subfolder found by GetMountDirs under every distinct bulk root.
            var directories = packages.Select(x => x.BulkMountDir).Distinct().ToList().SelectMany(GetMountDirs).ToList();

            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, directories, ReplayDirectory);

            if (_diaReplayWaitAfter > 0)
                Thread.Sleep(_diaReplayWaitAfter);
        }


        [Log(Level = MessageLevel.Info)]
        protected virtual void ReversePackagesInBulk(List<Package> packages)
        {
            // Packages mounted one by one have no bulk folder on disk, so GetMountDirs returns
            // nothing for them and only bulk-mounted subfolders are reversed.
            var directories = packages.Select(x => x.BulkMountDir).Distinct().ToList().SelectMany(GetMountDirs).ToList();
            ForEach(_diaReverseBatchSize, _diaReverseBatchWait, directories, ReverseDirectory);

            if (_diaReverseWaitAfter > 0)
                Thread.Sleep(_diaReverseWaitAfter);
        }

        [Log(Level = MessageLevel.Info, Args = true)]
        protected virtual void ReplayDirectory(string dir)
        {
            // Missing directories are skipped without recording a time. The recorded duration
            // covers only the ReplayAsync call returning, and it is added under a lock because
            // replays run from parallel ForEach bodies.
            if (!Directory.Exists(dir))
            {
                _logManager.WriteDebug("dir does not exist, will not replay");
                return;
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            _playerExeCommand.ReplayAsync(dir, GetSessionLock());

            stopwatch.Stop();
            lock (_replayTimes)
            {
                _replayTimes.Add(new Tuple<string, float>(dir, stopwatch.ElapsedMilliseconds));
            }
        }

        [Log(Level = MessageLevel.Info, Args = true)]
        protected virtual void ReverseDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                _logManager.WriteDebug("dir does not exist, will not reverse");
                return;
            }
            // Reverse errors are logged as warnings and swallowed.
            TryWarn(() =>
            {
                _playerExeCommand.Reverse(dir, true);
            });
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void HardReverse(bool realLogoff)
        {
            // Restarts services only on a real logoff on a single-user machine whose
            // Pdusecontainerservice registry value is not "1". Without the client service it
            // restarts the container service only; with it, it restarts both services unless this
            // user is the client service's user. Every other case returns without doing anything.
            _logManager.WriteDebug($"realLogoff                 : {realLogoff}");
            _logManager.WriteDebug($"_isMultiUserEnv            : {_isMultiUserEnv}");
            _logManager.WriteDebug($"_isClientServiceInstalled  : {_isClientServiceInstalled}");
            _logManager.WriteDebug($"_isUserSameAsClientService : {_isUserSameAsClientService}");
            if (!realLogoff)
            {
                _logManager.WriteDebug("realLogoff == false, skipping dia hard reset");
                return;
            }

            if (_isMultiUserEnv)
            {
                //if this is an RDS environment, we don't want to release the disk.
                _logManager.WriteDebug("_isMultiUserEnv == true, skipping dia hard reset");
                return;
            }

            var valpdusecontainerservice = (string)_registryManager.GetValue("HKEY_LOCAL_MACHINE\\Software\\Renvetor Labs\\ProfileUnity", "Pdusecontainerservice");
            _logManager.WriteDebug("pdusecontainerservice      : " + valpdusecontainerservice);
            // Only the exact string "1" skips the restart.
            if (valpdusecontainerservice == "1")
            {
                _logManager.WriteDebug("pdusecontainerservice == 1, skipping dia hard reset");
                return;
            }

            if (!_isClientServiceInstalled)
            {
                _logManager.WriteDebug("_isClientServiceInstalled == false, restarting container service");
                //on login clients running in console, the mtpu may not be running depending on when the dias are attempting to release.
                _prouNetCmdService.RestartContainerService();
                return;
            }
            if (_isUserSameAsClientService)
            {
                _logManager.WriteDebug("_isUserSameAsClientService == true, skipping");
                //client service is running as system, no hard reset is needed
                return;
            }

            _logManager.WriteDebug("_isUserSameAsClientService == false, restarting prou client service and container service");
            _prouNetCmdService.RestartClientAndContainerServices();
        }

        //Instead of going directly after the parent directory, go after the child directory.
        [Log]
        protected virtual List<string> GetMountDirs(string bulkMountDir)
        {
            // Lists the direct subfolders of a bulk mount root. Hidden ones and those whose path
            // contains !!!!! are skipped, and a subfolder whose path contains the fixed marker
            // string is replaced by its parent. Duplicates are removed, and a missing root gives
            // an empty list.
            var results = new List<string>();

            if (!Directory.Exists(bulkMountDir))
            {
                return results;
            }

            foreach (string folder in Directory.GetDirectories(bulkMountDir))
            {
                if (((int)new DirectoryInfo(folder).Attributes & (int)FileAttributes.Hidden) == (int)FileAttributes.Hidden)
                {
                    _logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + folder);
                    continue;
                }

                if (folder.Contains("!!!!!"))
                {
                    _logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + folder);
                    continue;
                }

                if (folder.Contains("2015-03-04UTC14-53-50-797-appdir-1"))
                {
                    results.Add(Directory.GetParent(folder).FullName);
                }
                else
                {
                    results.Add(folder);
                }
            }

            //get unique values
            results = results.Distinct().ToList();

            return results;
        }

        private bool GetSessionLock()
        {
            // True only in a multi-user environment when the current user differs from the client
            // service's user; ReplayDirectory and the JIT session id both depend on it.
            bool result = _isMultiUserEnv;

            if (_isUserSameAsClientService)
            {
                result = false;
            }

            return result;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void MountChildVhd(Package package)
        {
            // An existing ChildMountDir is taken as already mounted, and JIT packages are never
            // mounted. Otherwise the folder is created and Mount goes through Retry.Action with
            // MaxTries and SleepBetweenTriesInMs, with Unmount passed as its extra action. The
            // time is recorded under the parent file name.
            if (Directory.Exists(package.ChildMountDir))
            {
                _logManager.WriteDebug("child mount dir already exists, will not mount");
                return;
            }
            if (package.UseJitCalcuated)
            {
                _logManager.WriteDebug("package is jit, no need to mount");
                return;
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            if (!Directory.Exists(package.ChildMountDir))
            {
                Directory.CreateDirectory(package.ChildMountDir);
            }

            Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                () =>
                {
                    _vhdExeCommand.Mount(package.ChildVhdFile, package.ChildMountDir);
                },
                () =>
                {
                    _vhdExeCommand.Unmount(package.ChildVhdFile);
                });

            stopwatch.Stop();
            lock (_mountTimes)
            {
                _mountTimes.Add(new Tuple<string, float>(Path.GetFileName(package.ParentVhdFile), stopwatch.ElapsedMilliseconds));
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void UnmountChildVhd(Package package)
        {
            // Needs the child VHD file: if it is already gone, nothing is unmounted and the mount
            // folder stays. After unmounting, the folder is deleted without raising on failure.
            if (!File.Exists(package.ChildVhdFile))
            {
                _logManager.WriteDebug("child vhd file does not exist, will not unmount");
                return;
            }

            _vhdExeCommand.Unmount(package.ChildVhdFile);

            TryDelete(package.ChildMountDir, false);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> MountChildVhdsInBulk(List<Package> packages)
        {
            // Groups packages by BulkMountDir, empties and recreates each folder, then mounts
            // _diaMountInBulk child VHDs per call. A batch whose mount still fails after retries
            // is dropped as a whole. Example: 7 packages of one dia with bulk 3 make calls of 3, 3
            // and 1; if the second call fails, 4 packages are returned.
            var successfulPackages = new List<Package>();
            var packagesGrouped = packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList());

            foreach (KeyValuePair<string, List<Package>> kvp in packagesGrouped)
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                string bulkMountDir = kvp.Key;
                List<Package> bulkPackages = kvp.Value;

                // The recursive delete clears anything left from an earlier run before mounting
                // into the folder.
                if (Directory.Exists(bulkMountDir))
                {
                    Directory.Delete(bulkMountDir, true);
                }
                Directory.CreateDirectory(bulkMountDir);

                foreach (List<Package> batch in Batch(bulkPackages, _diaMountInBulk))
                {
                    try
                    {
                        Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                            () =>
                            {
                                _vhdExeCommand.Mount(batch.Select(x => x.ChildVhdFile).ToList(), bulkMountDir);
                            },
                            () =>
                            {
                                foreach (Package package in batch)
                                {
                                    _vhdExeCommand.Unmount(package.ChildVhdFile);
                                }
                            });
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteWarning($"MountChildVhdsInBulk {bulkMountDir} {ex.GetType().Name} {ex.Message}");
                        continue;
                    }
                    successfulPackages.AddRange(batch);
                }

                stopwatch.Stop();
                // Added without a lock because this loop runs sequentially.
                _mountTimes.Add(new Tuple<string, float>("bulk : " + bulkMountDir, stopwatch.ElapsedMilliseconds));
            }


            // A single wait after all groups, not one per group.
            if (_diaMountWaitAfter > 0)
                Thread.Sleep(_diaMountWaitAfter);

            return successfulPackages;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> MountChildVhds(List<Package> packages)
        {
            var successfulPackages = new List<Package>();
            // Mounts through MountChildVhd using the mount batch tuning. The shared result list is
            // locked because bodies may run in parallel.
            ForEach(_diaMountBatchSize, _diaMountBatchWait, packages, package =>
            {
                try
                {
                    MountChildVhd(package);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("MountChildVhds " + package.ParentVhdFile + " " + ex.GetType().Name + " " + ex.Message);
                    // Returning here leaves only this package's lambda, so the package is dropped
                    // from the result while the others continue.
                    return;
                }
                lock (successfulPackages)
                {
                    successfulPackages.Add(package);
                }
            });

            if (_diaMountWaitAfter > 0)
                Thread.Sleep(_diaMountWaitAfter);

            return successfulPackages;
        }

        [Log]
        protected virtual void DeleteBulkMountDirs(List<Package> packages)
        {
            // Each distinct bulk folder is deleted once, without raising on failure.
            var directories = packages.Select(x => x.BulkMountDir).Distinct().ToList();
            foreach (string directory in directories)
            {
                if (Directory.Exists(directory))
                {
                    TryDelete(directory, false);
                }
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void CreateChildVhd(Package package)
        {
            // Skipped when the child file already exists, so a child left from an earlier logon is
            // reused. JIT packages use the V3 command and others the original one, each through
            // Retry.Action.
            if (File.Exists(package.ChildVhdFile))
            {
                _logManager.WriteDebug("child vhd file already exists, will not create");
                return;
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            if (!Directory.Exists(package.ChildVhdDir))
            {
                Directory.CreateDirectory(package.ChildVhdDir);
            }

            if (package.UseJitCalcuated)
            {
                Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                    () =>
                    {
                        _vhdExeCommandV3.CreateChild(package.ParentVhdFile, package.ChildVhdFile);
                    });
            }
            else
            {
                Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                    () =>
                    {
                        _vhdExeCommand.CreateChild(package.ParentVhdFile, package.ChildVhdFile);
                    });
            }

            // Success is decided by the file's presence; a missing child raises
            // FileNotFoundException, which CreateChildVhds turns into a dropped package.
            if (!File.Exists(package.ChildVhdFile))
            {
                throw new FileNotFoundException("CreateChildVhd " + package.ChildVhdFile);
            }

            stopwatch.Stop();
            lock (_createChildTimes)
            {
                _createChildTimes.Add(new Tuple<string, float>(package.ChildVhdFile, stopwatch.ElapsedMilliseconds));
            }
        }

        [Log]
        protected virtual void DeleteChildVhd(Package package, bool realLogoff)
        {
            // With realLogoff the whole ChildVhdDir goes, including tokens and any local
            // package.xml, icon or shadow file kept there. Otherwise the child file is deleted
            // first and then the folder, and a missing child file leaves the folder in place.
            if (realLogoff)
            {
                if (!Directory.Exists(package.ChildVhdDir))
                {
                    _logManager.WriteDebug("child vhd dir does not exist, will not delete");
                    return;
                }

                TryDelete(package.ChildVhdDir, false);
            }
            else
            {
                if (!File.Exists(package.ChildVhdFile))
                {
                    _logManager.WriteDebug("child vhd file does not exist, will not delete");
                    return;
                }

                try
                {
                    File.Delete(package.ChildVhdFile);
                }
                catch
                {
                    _logManager.WriteWarning("unable to delete file");
                }

                TryDelete(package.ChildVhdDir, false);
            }

        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> CreateChildVhds(List<Package> packages)
        {
            var successfulPackages = new List<Package>();
            // Creates children using the create-child batch tuning; a failing package is logged
            // and left out of the result, and the result list is locked because bodies may run in
            // parallel.
            ForEach(_diaCreateChildBatchSize, _diaCreateChildBatchWait, packages, package =>
            {
                try
                {
                    CreateChildVhd(package);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("CreateChildVhds " + package.ParentVhdFile + " " + ex.GetType().Name + " " + ex.Message);
                    return;
                }
                lock (successfulPackages)
                {
                    successfulPackages.Add(package);
                }
            });

            if (_diaCreateChildWaitAfter > 0)
                Thread.Sleep(_diaCreateChildWaitAfter);

            return successfulPackages;
        }

        [Log]
        protected virtual int CountUserTokens(Package package)
        {
            // Counts *.token files directly in ChildVhdDir, one per user SID written by
            // WriteUserToken; a missing folder counts as 0.
            if (!Directory.Exists(package.ChildVhdDir))
            {
                _logManager.WriteDebug("child vhd dir does not exist, so usage is 0");
                return 0;
            }

            return Directory.GetFiles(package.ChildVhdDir, "*.token", SearchOption.TopDirectoryOnly).Length;
        }

        [Log]
        protected virtual void WriteUserToken(Package package)
        {
            // Replaces the current user's token with an empty file, since only its presence
            // matters to CountUserTokens.
            if (File.Exists(package.UserTokenFile))
                File.Delete(package.UserTokenFile);

            File.WriteAllText(package.UserTokenFile, "");
        }

        [Log]
        protected virtual void DeleteUserToken(Package package)
        {
            // Removes only this user's token; other users' tokens remain and keep the package
            // counted as in use.
            if (!File.Exists(package.UserTokenFile))
            {
                _logManager.WriteDebug("user token file does not exist, will not delete");
                return;
            }

            File.Delete(package.UserTokenFile);
        }

        [Log]
        protected virtual void LogonReport()
        {
            // Logs the sum, average, range and ratio for each timing list, then every raw entry in
            // seconds.
            _logManager.WriteDebug("Summary:");
            SummaryReport(_createChildTimes, "create child");
            SummaryReport(_mountTimes, "mount       ");
            SummaryReport(_replayTimes, "replay      ");
            _logManager.WriteDebug("");
            _logManager.WriteDebug($"   logon dias time : {_logonDiasTime / 1000f:0.000}s");

            _logManager.WriteDebug("Raw:");
            RawReport(_createChildTimes, "create child");
            RawReport(_mountTimes, "mount       ");
            RawReport(_replayTimes, "replay      ");

            // The spread between the slowest and fastest entry, in seconds; for example 1200 and
            // 800 ms give 0.4, and an empty list gives 0.
            float Range(List<Tuple<string, float>> data)
            {
                return (data.Select(x => x.Item2).DefaultIfEmpty().Max() -
                        data.Select(x => x.Item2).DefaultIfEmpty().Min()) / 1000f;
            }

            // Average divided by range, as a percentage; for example 1.0 s over 0.4 s gives 250.
            float Variance(float average, float range)
            {
                return average / range * 100f;
            }

            void SummaryReport(List<Tuple<string, float>> data, string name)
            {
                float sum = Sum(data);
                float average = Average(data);
                float range = Range(data);
                float variance = Variance(average, range);

                _logManager.WriteDebug($"   {name} :");
                _logManager.WriteDebug($"      sum      : {sum:0.000}s");
                _logManager.WriteDebug($"      average  : {average:0.000}s");
                _logManager.WriteDebug($"      range    : {range:0.000}s");
                _logManager.WriteDebug($"      variance : {variance:0.000}%");
            }

            void RawReport(List<Tuple<string, float>> data, string name)
            {
                _logManager.WriteDebug($"   {name} :");
                foreach (Tuple<string, float> item in data)
                {
                    _logManager.WriteDebug($"      {item.Item2 / 1000f:0.000}s   {item.Item1} ");
                }
            }
        }

        [Log]
        protected virtual void LockPackage(Package package, Action action)
        {
            // Serialises work on one parent VHD across sessions, using a mutex named
            // Global\flexappdia- plus the parent path hash; the Global\ prefix makes it visible in
            // every Windows session. The wait is up to 900000 ms (15 minutes), and a
            // TimeoutException is logged and swallowed, so the caller carries on.
            try
            {
                MutexUtil.MutexLock("Global\\flexappdia-" + package.ParentVhdFileNameMd5, 900000, _logManager, action);
            }
            catch (TimeoutException ex)
            {
                _logManager.WriteError(ex);
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void LaunchModuleInSeparateAsyncProcess()
        {

            //get a temp folder
            string dir = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");
            // Copies the current ini to a uniquely named file under a fixed subfolder of the
            // environment temp directory. It then starts the client executable in logon mode for
            // this module only, with AsyncModule True and the copied ini.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            //create a temp ini file name.....
            var tempIni = Path.Combine(dir, Guid.NewGuid() + ".ini");

            //there might be credentials in the ini - copy it locally for processing
            bool iniDoesExist = false;
            try
            {
                iniDoesExist = _fileSystem.File.Exists(_settingsManager.Ini);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + _settingsManager.Ini + " failed: check credentials.");
            }
            // When the ini cannot be found, the argument still names the temp path, which then
            // does not exist.
            if (iniDoesExist)
            {
                _fileSystem.File.Download(_settingsManager.Ini, tempIni, true);
            }

            //setup exe args
            string exe = _appPaths.ProfileUnityNetClientExe;
            string args = $"/LogPerModule False /Mode Logon /Module FlexAppDIA /AsyncModule True /FilterResults {_settingsManager.FilterResults} /Ini \"{tempIni}\"";


            _logManager.WriteDebug($"exe  : {exe}");
            _logManager.WriteDebug($"args : {args}");

            _commandLineManager.RunAsync(exe, args);
        }

        [Log(Args = true)]
        protected virtual void HideAndSetDirectoryPermissions(string directory)
        {
            // Sets the hidden attribute if it is absent and adds a full-control allow rule for the
            // built-in Users group. The rule is inherit-only for subfolders and files, so it
            // applies to everything created inside, such as child and mount folders, but not to
            // the directory itself.
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            var info = new DirectoryInfo(directory);

            if (((int)info.Attributes & (int)FileAttributes.Hidden) != (int)FileAttributes.Hidden)
            {
                _logManager.WriteDebug("hiding directory");
                info.Attributes |= FileAttributes.Hidden;
            }

            _logManager.WriteDebug("setting directory permissions");
            DirectorySecurity directorySecurity = info.GetAccessControl();
            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            FileSystemAccessRule directoryAcl = new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
            directorySecurity.AddAccessRule(directoryAcl);
            info.SetAccessControl(directorySecurity);
        }

        [Log(Args = true)]
        protected virtual void TryDelete(string directory, bool throwError)
        {
            // The recursive delete runs through Retry.Action, and afterwards the directory's
            // existence is the only test of success. A leftover directory logs a warning and
            // throws only when throwError is true; every caller in this class passes false.
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, false,
                () =>
                {
                    if (Directory.Exists(directory))
                        Directory.Delete(directory, true);
                });

            if (Directory.Exists(directory))
            {
                _logManager.WriteWarning("unable to delete dir max tries exceeded");
                if (throwError)
                    throw new Exception("unable to delete directory " + directory);
            }
        }

        private void TryEat(Action action)
        {
            try
            {
                action();
            }
            catch { }
        }

        private void TryWarn(Action action)
        {
            // Logs the exception type and message as a warning and returns, so sequences of
            // teardown steps continue past a failure.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning(ex.GetType().Name + " " + ex.Message);
            }
        }

        [Log(Args = true)]
        protected virtual void SetJitCutConfig(string file, bool validate)
        {
            // Sets the Validate setting under
            // configuration/applicationSettings/JitCut.Properties.Settings to True or False, as
            // written by bool.ToString, and saves the file. A missing element makes First throw,
            // which is logged as a warning and leaves the file unchanged; a missing file is
            // skipped.
            if (!File.Exists(file))
            {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            try
            {
                XDocument doc = XDocument.Load(file);
                XElement value = doc
                    .Descendants("configuration")
                    .First()
                    .Descendants("applicationSettings")
                    .First()
                    .Descendants("JitCut.Properties.Settings")
                    .First()
                    .Descendants("setting")
                    .First(x => { var xAttribute = x.Attribute("name"); return xAttribute != null && xAttribute.Value == "Validate"; })
                    .Descendants("value")
                    .First();

                if (value != null)
                {
                    value.Value = validate.ToString();
                }

                doc.Save(file);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("a problem occured setting the jitcutconfig file=" + file);
                _logManager.WriteWarning(ex);
            }
        }

        private static List<List<T>> Batch<T>(IEnumerable<T> source, int size)
        {
            // Splits the source into consecutive chunks by index / size; for example 7 items with
            // size 3 give [0,1,2], [3,4,5] and [6]. The size must be positive: ForEach calls it
            // only with values above 0, and MountChildVhdsInBulk only with values above 1.
            return (from item in source.Select((value, inx) => new { item = value, inx })
                    group item by item.inx / size into g
                    select g.Select(x => x.item).ToList()).ToList();
        }

        private void ForEach<TSource>(int batchsize, int batchwait, IEnumerable<TSource> source, Action<TSource> body)
        {
            // A negative batch size runs a sequential foreach, and 0 runs one Parallel.ForEach
            // over everything. A positive size runs chunks of that size, each in parallel and each
            // followed by a batchwait sleep when batchwait is positive, the last chunk included.
            // Example: 10 items, size 4 and wait 500 give chunks of 4, 4 and 2 and 1.5 s of sleep.
            if (batchsize < 0)
            {
                foreach (var item in source) body(item);
            }
            else if (batchsize == 0)
            {
                Parallel.ForEach(source, body);
            }
            else
            {
                foreach (var batch in Batch(source, batchsize))
                {
                    Parallel.ForEach(batch, body);
                    if (batchwait > 0) Thread.Sleep(batchwait);
                }
            }
        }


        private void TranslateTuning(string tuning, out int bulk, out int batchsize, out int batchwait,
            out int waitafter)
        {
            // Parses a semicolon-separated, case-insensitive list of key=value pairs with the keys
            // bulk, batchsize, batchwait and waitafter. Each out value starts at -9999 and keeps
            // it when its key is absent or not an integer; unknown parts are ignored and a later
            // duplicate key wins. Example: "BatchSize=2;batchwait=250;foo" gives batch size 2,
            // wait 250, and bulk and wait-after of -9999.
            bulk = -9999;
            batchsize = -9999;
            batchwait = -9999;
            waitafter = -9999;

            try
            {
                if (string.IsNullOrEmpty(tuning))
                    return;

                tuning = tuning.ToLowerInvariant();

                var parts = tuning.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 0)
                    return;

                foreach (var part in parts)
                {
                    if (part.StartsWith("bulk="))
                    {
                        if (int.TryParse(part.Replace("bulk=", ""), out var val))
                            bulk = val;
                    }
                    else if (part.StartsWith("batchsize="))
                    {
                        if (int.TryParse(part.Replace("batchsize=", ""), out var val))
                            batchsize = val;
                    }
                    else if (part.StartsWith("batchwait="))
                    {
                        if (int.TryParse(part.Replace("batchwait=", ""), out var val))
                            batchwait = val;
                    }
                    else if (part.StartsWith("waitafter="))
                    {
                        if (int.TryParse(part.Replace("waitafter=", ""), out var val))
                            waitafter = val;
                    }
                }
            }
            catch { }
        }

        internal static float Sum(List<Tuple<string, float>> data)
        {
            // Sums the milliseconds and returns seconds; DefaultIfEmpty makes an empty list give
            // 0.
            return data.Select(x => x.Item2).DefaultIfEmpty().Sum() / 1000f;
        }

        internal static float Average(List<Tuple<string, float>> data)
        {
            // Averages in seconds, for example 1200 and 800 ms give 1.0; an empty list averages
            // its single default and gives 0.
            return data.Select(x => x.Item2).DefaultIfEmpty().Average() / 1000f;
        }

        /// <summary>
        /// Per-package working state built by GatherPackages and changed by later steps.
        /// ParentVhdFile and the package.xml and icon paths may be rewritten to local copies in
        /// ChildVhdDir, while RemoteParentVhdFile keeps the path built from VhdPath and VhdName.
        /// UseJitRaw is the configured setting and UseJitCalcuated the result of
        /// CalcuatePackagesUseJit.
        /// </summary>
        internal class Package
        {
            public bool UseCacheMode { get; set; }
            public string RemoteParentVhdFile { get; set; }
            public string ParentVhdFile { get; set; }
            public string ParentVhdFileNameMd5 { get; set; }
            public string PackageXmlFile { get; set; }
            public string PackageIcoFile { get; set; }
            public string ChildMountDir { get; set; }
            public string BulkMountDir { get; set; }
            public string UserTokenFile { get; set; }
            public string LocalPackageIcoFile { get; set; }
            public string ChildVhdDir { get; set; }
            public string ChildVhdFile { get; set; }
            public bool IsPackageAlreadyInstalled { get; set; }
            public bool UseJitRaw { get; set; }
            public bool UseJitCalcuated { get; set; }
            public string UseJitDebugMessage { get; set; }
            public Common.Files.PackageXml.PackageXml PackageXml { get; set; }
            public PackageType PackageType { get; set; }
        }
    }
}
