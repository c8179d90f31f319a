/*
 * Attaches and detaches application packages stored as VHD files for the current session, driven
 * by Logon and Logoff. Both entry points check the configured package groups against their
 * filters, load machine state and tuning into instance fields, and build one Package record per
 * VHD with derived local paths. They then copy cloud or cache-mode metadata files into a
 * per-package child directory. Logon creates child disks over each parent VHD, mounts and replays
 * them, or hands link-based packages to the container service's JIT playback; in a multi-user
 * setup it adds per-user tokens under a machine-wide mutex. Logoff reverses, unmounts and deletes
 * in the opposite order, and on a real logoff may restart services; tuning strings decide whether
 * each phase runs sequentially, fully in parallel or in timed batches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Xml;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
namespace BrisaTec.ProfileUnity.Client.Module {
    /// <summary>
    /// Instance fields are filled by LoadMachineData at the start of every Logon or Logoff and read
    /// by the later steps, so any step called on its own assumes InitialPackageWork has already run
    /// on this instance.
    /// </summary>
    internal class FlexAppDiaModule_6_8_4 : IFlexAppDiaModule_6_8_4 {

        /// <summary>
        /// Retry settings shared by the mount, create-child and delete wrappers: up to 5 attempts
        /// with 5000 ms between them.
        /// </summary>
        private const int MaxTries = 5;
        private const int SleepBetweenTriesInMs = 5000;
        /// <summary>
        /// Stays -1 until LoadSessionId runs; ReplayPackage also passes -1 instead of this value
        /// when GetSessionLock is false.
        /// </summary>
        private int _sessionId = -1;

        /// <summary>
        /// When true, create and mount go through the V2 VHD command; when false they use the V1
        /// command. Child disks of JIT packages are created with the V3 command either way.
        /// </summary>
        private bool _useDiskPart;

        private readonly IAppPaths _appPaths;
        private readonly AzureCredential _azureCredential;
        private readonly AzureConfiguration _azureConfiguration;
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
        private readonly S3Configuration _s3Configuration;
        private readonly S3Credential _s3Credential;
        private readonly ISettingsManager _settingsManager;
        private readonly IShortcutCleanupExe _shortcutCleanupExe;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly IVhdExeCommandV2 _vhdExeCommandV2;
        private readonly IVhdExeCommandV3 _vhdExeCommandV3;
        private readonly ISecondaryPath _secondaryPath;
        private readonly IRegistryManager _registryManager;

        /// <summary>
        /// Tuning values set by LoadPerformanceTuning and consumed by ForEach: a batch size of -1
        /// runs items one by one, 0 runs all of them in parallel, and n &gt; 0 runs parallel
        /// batches of n. Batch wait is a pause in ms after each batch, and wait-after is a pause in
        /// ms once the whole phase is done.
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
        /// <summary>
        /// A value above 1 makes LogonPackagesInBulk mount child disks in groups of this size into
        /// the shared bulk directory; 1 or less mounts each disk into its own child mount
        /// directory. The default is 10.
        /// </summary>
        private int _diaMountInBulk;
        private int _diaMountWaitAfter;
        private int _diaReplayBatchSize;
        private int _diaReplayBatchWait;
        /// <summary>
        /// Only read when bulk mounting is on: 1 replays each bulk directory's root, and any other
        /// value replays the subdirectories that GetMountDirs finds inside it.
        /// </summary>
        private int _diaReplayInBulk;
        private int _diaReplayWaitAfter;
        private int _diaReverseBatchSize;
        private int _diaReverseBatchWait;
        private int _diaReverseWaitAfter;

        /// <summary>
        /// Timing lists of (name, milliseconds) pairs that feed LogonReport. They grow for the life
        /// of the instance, and the create, mount and replay steps append to them under a lock
        /// because ForEach may call those steps from several threads.
        /// </summary>
        private List<Tuple<string, float>> _createChildTimes = new List<Tuple<string, float>>();
        private bool _isClientServiceInstalled;
        private bool _isContainerServiceRunning;
        private bool _isMultiUserEnv;
        private bool _isPhotonAgentServiceInstalled;
        private bool _isUserSameAsClientService;
        /// <summary>
        /// Wall-clock milliseconds of the last LogonDias run, reported by LogonReport.
        /// </summary>
        private float _logonDiasTime;
        private List<Tuple<string, float>> _mountTimes = new List<Tuple<string, float>>();
        private List<Tuple<string, float>> _replayTimes = new List<Tuple<string, float>>();

        /// <summary>
        /// Shell32 export that EmptyRecycleBin calls to empty the recycle bin under a given root
        /// path, with the UI flags passed in.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "SHEmptyRecycleBin")]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlag dwFlags);

        /// <summary>
        /// Only stores the injected services and settings; no machine state is read until Logon or
        /// Logoff runs InitialPackageWork.
        /// </summary>
        public FlexAppDiaModule_6_8_4(
            ILogManager logManager, ICloudFileSystemReadOnly fileSystem, IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand, IVhdExeCommandV2 vhdExeCommandV2, IVhdExeCommandV3 vhdExeCommandV3,
            IPlayerExeCommand playerExeCommand, IComputerInfo computerInfo, ISettingsManager settingsManager,
            IModuleErrorHandler moduleErrorHandler, ICommandLineManager commandLineManager, 
            IAppPaths appPaths, IBrisatecContainerService brisatecContainerService, IHashManager hashManager,
            IProuNetClientService prouNetClientService, IFlexAppDiaShortcutManager flexAppDiaShortcutManager, 
            IShortcutCleanupExe shortcutCleanupExe, IFlexAppDiaSettings flexAppDiaSettings,
            IPhotonAgentService photonAgentService, S3Credential s3Credential, S3Configuration s3Configuration,
            AzureCredential azureCredential, AzureConfiguration azureConfiguration, GoogleCredential googleCredential,
            IProuNetCmdService prouNetCmdService, ISecondaryPath secondaryPath, IRegistryManager registryManager) {
            _logManager = logManager;
            _fileSystem = fileSystem;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
            _vhdExeCommandV2 = vhdExeCommandV2;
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
            _azureConfiguration = azureConfiguration;
            _googleCredential = googleCredential;
            _prouNetCmdService = prouNetCmdService;
            _secondaryPath = secondaryPath;
            _registryManager = registryManager;
        }

        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash) {
            // The whole logon runs inside the module error handler, tagged as the FlexAppDIA
            // module.
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () => {
                if (ShouldProcessingBePerformed(flexAppDias)) {
                    // Logon does all of its work only when the AsyncModule setting is on; Logoff
                    // has no such check.
                    if (_settingsManager.AsyncModule) {

                        //first time processing
                        var packages = InitialPackageWork(ref flexAppDias, iniFileNameAndPathHash);
                        
                        //log anything that always has to run at logoff
                        //anything that needs to happen during logon will happen within Logon public method
                        if (_isMultiUserEnv == false) {
                            // In a single-user setup, packages whose child or bulk mount directory
                            // still exists are first torn down with realLogoff false. That deletes
                            // only their child VHD files and keeps the downloaded metadata, so the
                            // logon that follows starts from fresh child disks. In a multi-user
                            // setup this pass is skipped, because packages there are shared
                            // through tokens and a mutex.
                            LogoffDias(packages.Where(x => x.IsPackageAlreadyInstalled).ToList(), false);
                        } else {
                            _logManager.WriteDebug("_isMultiUserEnv==true, skipping prelogon logoff");
                        }

                        // LogonReport runs after LogonDias so it covers this run's timings.
                        // ManageShortcuts receives the list as InitialPackageWork rewrote it
                        // through ref, so dias that failed their filter or have no packages are
                        // already gone.
                        LogonDias(packages);
                        LogonReport();
                        ManageShortcuts(flexAppDias, iniFileNameAndPathHash);

                        // Shortcut cleanup is skipped when the photon agent service is installed
                        // or the session runs as the client service's user; otherwise it is
                        // started without waiting for it to finish.
                        if (_photonAgentService.IsInstalled()) {
                            _logManager.WriteDebug("appstream detected, will not run shortcut cleanup");
                        }
                        else if (_prouNetClientService.IsUserSameAsService()) {
                            _logManager.WriteDebug("current user is the same as client service user, will not run shortcut cleanup");
                        } else {
                            _shortcutCleanupExe.RunAsync(true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Always a real logoff: child VHD directories are deleted, HardReverse may restart
        /// services, and shortcut targets are removed.
        /// </summary>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash) {
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () => {
                if (ShouldProcessingBePerformed(flexAppDias)) {
                    var packages = InitialPackageWork(ref flexAppDias, iniFileNameAndPathHash);
                    LogoffDias(packages, true);
                }
            });
        }

        /// <summary>
        /// An empty list short-circuits to false; otherwise processing happens if at least one
        /// dia's filter passes. ProcessFilters later drops the individual dias that fail.
        /// </summary>
        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias) {
            if (flexAppDias.Any() == false) return false;
            return flexAppDias.Any(x => _filterModule.Process(x.Filter));
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual List<Package> InitialPackageWork(ref IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash) {
            LoadMachineData();
            flexAppDias = ProcessFilters(flexAppDias);
            var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            GetCloudPackages(packages);
            return packages;
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void LogonDias(List<Package> packages) {

            if (packages == null || packages.Count == 0) {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // _isContainerServiceRunning reflects the state when LoadMachineData ran, so the
            // service is started at most once per call from here.
            if (_isContainerServiceRunning == false) {
                _brisatecContainerService.Start();
            }

            HideOldRootMountDirs();
            CreateAndHideRootMountDir();
            CreateShadows(packages);

            // logon is true, so a package whose child mount directory already holds content is
            // forced to non-JIT and keeps using that existing mount.
            CalcuatePackagesUseJit(packages, true);
            packages = SortPackages(packages);
            LogPackages(packages);

            // In a multi-user setup every package goes through LogonPackage under its mutex.
            // Otherwise the JIT packages go one by one and the rest go to the bulk path. For
            // example, with 5 packages of which 2 are JIT, the 2 use LogonPackages and the 3 use
            // LogonPackagesInBulk. A single non-JIT package instead takes the per-package path,
            // mounting into its child mount directory rather than a bulk directory.
            if (_isMultiUserEnv) {
                LogonPackages(packages);
            }
            else {
                var jitPackages = packages.Where(x => x.UseJitCalcuated).ToList();
                var nonJitPackages = packages.Where(x => x.UseJitCalcuated == false).ToList();
                LogonPackages(jitPackages);
                if (nonJitPackages.Count == 1) {
                    LogonPackages(nonJitPackages);
                }else {
                    LogonPackagesInBulk(nonJitPackages);
                }
            }

            // After all packages are logged on, the JitCut config's Validate setting is written as
            // True.
            SetJitCutConfig(_appPaths.JitCutExeConfig, true);

            stopWatch.Stop();
            _logonDiasTime = stopWatch.ElapsedMilliseconds;
        }

        [LogAttribute]
        protected virtual void LogonPackages(List<Package> packages) {
            // Uses the logon tuning's batch size and wait; LogonPackage catches its own
            // exceptions, so one package failing does not stop the batch.
            ForEach(_diaLogonBatchSize, _diaLogonBatchWait, packages, LogonPackage);
        }

        [LogAttribute]
        protected virtual void LogonPackage(Package package) {
            try {
                if (_isMultiUserEnv) {
                    LockPackage(package,
                        () => {
                            CreateChildVhd(package);
                            MountChildVhd(package);
                            ReplayPackage(package);
                            // The token is written last, so an exception in an earlier step leaves
                            // no token, and the package then does not count as in use by this
                            // user.
                            WriteUserToken(package);
                        });
                }
                else {
                    CreateChildVhd(package);
                    MountChildVhd(package);
                    ReplayPackage(package);
                }
            } catch (Exception e) {
                _logManager.WriteError(e);
            }
        }

        [LogAttribute]
        protected virtual void LogonPackagesInBulk(List<Package> packages) {
            if (packages == null || packages.Count == 0) {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            var successfulPackages = CreateChildVhds(packages);
            // A bulk size above 1 mounts groups of child disks into each shared BulkMountDir;
            // otherwise every disk mounts into its own ChildMountDir.
            successfulPackages = _diaMountInBulk > 1
                ? MountChildVhdsInBulk(successfulPackages)
                : MountChildVhds(successfulPackages);
            // The replay target follows the mount layout. Per-package mounts replay each
            // ChildMountDir, while bulk mounts replay either the bulk directory itself (replay
            // bulk 1) or the subdirectories that GetMountDirs finds in it.
            if (_diaMountInBulk <= 1) {
                ForEach(_diaReplayBatchSize, _diaReplayBatchWait, successfulPackages.Select(x => x.ChildMountDir).ToList(), ReplayDirectory);
            }
            else if (_diaReplayInBulk == 1) {
                ReplayPackagesInBulkFromRoot(successfulPackages);
            }
            else {
                ReplayPackagesInBulkFromSubDir(successfulPackages);
            }


            // Except compares Package instances by reference, since Package has no equality
            // override; the survivors are the same objects, so the difference is exact. Each
            // failed package is first fully logged off with realLogoff true, deleting its child
            // VHD directory, and then gets one more attempt through LogonPackage, which mounts it
            // into its ChildMountDir rather than the bulk directory.
            var failedPackages = packages.Except(successfulPackages).ToList();
            if (failedPackages.Count > 0) {
                _logManager.WriteWarning("some packages failed to playback, attempting to clean up...");
                failedPackages.ForEach(package => { LogoffPackage(package, true); });
                _logManager.WriteWarning("attempting one more time to playback failed packages...");
                failedPackages.ForEach(LogonPackage);
            }
        }


        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void LogoffDias(List<Package> packages, bool realLogoff) {

            if (packages == null || packages.Count == 0) {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            if (_isContainerServiceRunning == false) {
                _brisatecContainerService.Start();
            }

            // logon is false, so the child-mount-directory check is skipped. JIT here depends only
            // on the raw flag, the local package XML and its link data, and it decides whether
            // ReversePackage also calls ReverseJitPlayback.
            CalcuatePackagesUseJit(packages, false);
            LogPackages(packages);

            // Bulk mount subdirectories are reversed before any disk is unmounted.
            // DeleteBulkMountDirs then runs only after LogoffPackages has unmounted the child
            // disks behind them.
            ReversePackagesInBulk(packages);

            LogoffPackages(packages, realLogoff);

            DeleteBulkMountDirs(packages);
            // HardReverse checks realLogoff itself, so the pre-logon pass from Logon always skips
            // it.
            HardReverse(realLogoff);

            if (realLogoff) {
                _flexAppDiaShortcutManager.RemoveValidTargets();
            }
        }

        [LogAttribute]
        protected virtual void LogoffPackages(List<Package> packages, bool realLogoff) {
            // Uses the logoff tuning's batch size and wait; realLogoff is passed through to every
            // package.
            ForEach(_diaLogoffBatchSize, _diaLogoffBatchWait, packages, package => LogoffPackage(package, realLogoff));
        }

        [LogAttribute]
        protected virtual void CleanupShadowedVhd(Package package) {
            if (package.PackageType == PackageType.Cloud || package.PackageType == PackageType.LwCloud || package.UseCacheMode ) {
                _brisatecContainerService.DeleteShadowVhd(package.ParentVhdFile);
            }
        }


        [LogAttribute]
        protected virtual void LogoffPackage(Package package, bool realLogoff) {
            if (_isMultiUserEnv) {
                LockPackage(package, () => {
                    DeleteUserToken(package);
                    var tokenCount = CountUserTokens(package);
                    if (tokenCount > 0) {
                        _logManager.WriteDebug(string.Format("package usage is {0}, dont need to uninstall", tokenCount));
                        return;
                    }
                    UninstallPackage();
                });
            }
            else {
                UninstallPackage();
            }

            // Each teardown step is wrapped in TryWarn, so a failing reverse or unmount still lets
            // the later delete and shadow cleanup run. The order is reverse, then unmount, then
            // delete, then shadow cleanup.
            void UninstallPackage() {
                TryWarn(() => { ReversePackage(package); });
                TryWarn(() => { UnmountChildVhd(package); });
                TryWarn(() => { DeleteChildVhd(package, realLogoff); });
                TryWarn(() => { CleanupShadowedVhd(package); });
            }
        }
        
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ManageShortcuts(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash) {
            
            if (flexAppDias == null || flexAppDias.Count == 0) {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            // Builds a separate set of Package records rather than reusing the logon list,
            // downloading cloud package XMLs if needed; XMLs that fail to load are left out.
            var packageXmls = GatherPackageXmls(flexAppDias, iniFileNameAndPathHash);
            if (packageXmls == null || packageXmls.Count == 0) {
                _logManager.WriteDebug("no package xmls, will not process");
                return;
            }

            _logManager.WriteDebug("package xmls:");
            packageXmls.ForEach(x => {
                _logManager.WriteDebug("   " + x.DisplayName);
                x.Links?.ForEach(y => _logManager.WriteDebug("      " + y.Location));
            });

            _flexAppDiaShortcutManager.AddToValidTargets(packageXmls);
        }

        [LogAttribute]
        protected virtual IList<FlexAppDia> ProcessFilters(IList<FlexAppDia> flexAppDias) {
            var processedFlexAppDias = new List<FlexAppDia>();
            var count = 0;
            foreach (var flexAppDia in flexAppDias) {
                if (_filterModule.Process(flexAppDia.Filter) == false) {
                    _logManager.WriteDebug(string.Format("Filter == false, will not process flexappdia {0}", count));
                    continue;
                }

                if (flexAppDia.FlexAppPackages == null || flexAppDia.FlexAppPackages.Count == 0) {
                    _logManager.WriteDebug(string.Format("no packages, will not process flexappdia {0}", count));
                    continue;
                }

                processedFlexAppDias.Add(flexAppDia);
                count += 1;
            }

            return processedFlexAppDias;
        }

        [LogAttribute]
        protected virtual void LogPackages(List<Package> packages) {
            packages.ForEach(_logManager.WriteDebug);
        }

        [LogAttribute]
        protected virtual List<Package> SortPackages(List<Package> packages) {
            // Orders JIT packages first. OrderByDescending is a stable sort, so packages keep
            // their configured order within each group.
            return packages.OrderByDescending(x => x.UseJitCalcuated).ToList();
        }

        [LogAttribute]
        protected virtual void HideOldRootMountDirs() {
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA,
                () => {
                    foreach (var directory in _appPaths.FlexAppDiaTempOld) {
                        if (Directory.Exists(directory))
                            HideAndSetDirectoryPermissions(directory);
                    }
                });
        }

        [LogAttribute]
        protected virtual void CreateAndHideRootMountDir() {
            // The hidden attribute and permissions are applied only when the directory is created
            // here; an existing root is left as it is.
            var mountRootDirectory = _appPaths.FlexAppDiaTemp;
            if (Directory.Exists(mountRootDirectory) == false) {
                _logManager.WriteDebug("creating mountRootDirectory=" + mountRootDirectory);
                Directory.CreateDirectory(mountRootDirectory);
                HideAndSetDirectoryPermissions(mountRootDirectory);
            }
        }


        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void LoadMachineData() {
            LoadIsMultiUserEnv();
            LoadClientServiceData();
            LoadSessionId();
            LoadPerformanceTuning();
            LoadIsContainerServiceRunning();
            LoadIsPhotonAgentServiceInstalled();
        }

        [LogAttribute]
        protected virtual void LoadIsMultiUserEnv() {
            // A machine with the Remote Desktop Services role counts as multi-user, which switches
            // logon and logoff to per-package mutexes and user tokens.
            _isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug(string.Format("_isMultiUserEnv={0}", _isMultiUserEnv));
        }

        [LogAttribute]
        protected virtual void LoadClientServiceData() {
            _isClientServiceInstalled = _prouNetClientService.IsInstalled();
            _isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug(string.Format("_isClientServiceInstalled={0}", _isClientServiceInstalled));
            _logManager.WriteDebug(string.Format("_isUserSameAsClientService={0}", _isUserSameAsClientService));
        }

        [LogAttribute]
        protected virtual void LoadSessionId() {
            // The session id of the running process; it is passed to shadow creation and JIT
            // playback.
            _sessionId = Process.GetCurrentProcess().SessionId;
            _logManager.WriteDebug(string.Format("_sessionId={0}", _sessionId));
        }

        [LogAttribute]
        protected virtual void LoadIsContainerServiceRunning() {
            _isContainerServiceRunning = _brisatecContainerService.IsRunning();
            _logManager.WriteDebug(string.Format("_isContainerServiceRunning={0}", _isContainerServiceRunning));
        }

        [LogAttribute]
        protected virtual void LoadIsPhotonAgentServiceInstalled() {
            _isPhotonAgentServiceInstalled = _photonAgentService.IsInstalled();
            _logManager.WriteDebug(string.Format("_isPhotonAgentServiceInstalled={0}", _isPhotonAgentServiceInstalled));
        }

        [LogAttribute]
        protected virtual void LoadPerformanceTuning() {

            var diaCreateChildTuning = _flexAppDiaSettings.DiaCreateChildTuning;
            // The create-child tuning ignores its bulk value, which goes into a local variable.
            TranslateTuning(diaCreateChildTuning,
                out var diaCreateChildTuningBulk,
                out _diaCreateChildBatchSize,
                out _diaCreateChildBatchWait,
                out _diaCreateChildWaitAfter);

            //default
            if (_diaCreateChildBatchSize < -1) _diaCreateChildBatchSize = -1;
            if (_diaCreateChildBatchWait < -1) _diaCreateChildBatchWait = 0;
            if (_diaCreateChildWaitAfter < -1) _diaCreateChildWaitAfter = 0;

            _logManager.WriteDebug("DiaCreateChildTuning=" + diaCreateChildTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}, waitafter={2}",
                _diaCreateChildBatchSize, _diaCreateChildBatchWait, _diaCreateChildWaitAfter));


            // The mount tuning is the only one whose bulk value selects bulk mounting; a missing
            // bulk defaults to 10 groups-of-disks size.
            var diaMountTuning = _flexAppDiaSettings.DiaMountTuning;
            TranslateTuning(diaMountTuning,
                out _diaMountInBulk,
                out _diaMountBatchSize,
                out _diaMountBatchWait,
                out _diaMountWaitAfter);

            //default
            if (_diaMountInBulk < -1) _diaMountInBulk = 10;
            if (_diaMountBatchSize < -1) _diaMountBatchSize = -1;
            if (_diaMountBatchWait < -1) _diaMountBatchWait = 0;
            if (_diaMountWaitAfter < -1) _diaMountWaitAfter = 0;

            _logManager.WriteDebug("DiaMountTuning=" + diaMountTuning);
            _logManager.WriteDebug(string.Format("bulk={0}, batchsize={1}, batchwait={2}, waitafter={3}", _diaMountInBulk, _diaMountBatchSize, _diaMountBatchWait, _diaMountWaitAfter));


            // A missing replay bulk defaults to 0, which makes bulk-mounted packages replay from
            // their subdirectories.
            var diaReplayTuning = _flexAppDiaSettings.DiaReplayTuning;
            TranslateTuning(diaReplayTuning,
                out _diaReplayInBulk,
                out _diaReplayBatchSize,
                out _diaReplayBatchWait,
                out _diaReplayWaitAfter);

            //default
            if (_diaReplayInBulk < -1) _diaReplayInBulk = 0;
            if (_diaReplayBatchSize < -1) _diaReplayBatchSize = -1;
            if (_diaReplayBatchWait < -1) _diaReplayBatchWait = 0;
            if (_diaReplayWaitAfter < -1) _diaReplayWaitAfter = 0;

            _logManager.WriteDebug("DiaReplayTuning=" + diaReplayTuning);
            _logManager.WriteDebug(string.Format("bulk={0}, batchsize={1}, batchwait={2}, waitafter={3}", _diaReplayInBulk, _diaReplayBatchSize, _diaReplayBatchWait, _diaReplayWaitAfter));

            var diaReverseTuning = _flexAppDiaSettings.DiaReverseTuning;
            // The reverse tuning also writes its bulk value into the same discarded local
            // variable.
            TranslateTuning(diaReverseTuning,
                out diaCreateChildTuningBulk,
                out _diaReverseBatchSize,
                out _diaReverseBatchWait,
                out _diaReverseWaitAfter);

            //default
            if (_diaReverseBatchSize < -1) _diaReverseBatchSize = -1;
            if (_diaReverseBatchWait < -1) _diaReverseBatchWait = 0;
            if (_diaReverseWaitAfter < -1) _diaReverseWaitAfter = 0;

            _logManager.WriteDebug("DiaReverseTuning=" + diaReverseTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}, waitafter={2}",
                _diaReverseBatchSize, _diaReverseBatchWait, _diaReverseWaitAfter));

            // The logon tuning reads only batch size and batch wait; its bulk and wait-after
            // values go to local variables.
            var diaLogonTuning = _flexAppDiaSettings.DiaLogonTuning;
            TranslateTuning(diaLogonTuning,
                out diaCreateChildTuningBulk,
                out _diaLogonBatchSize,
                out _diaLogonBatchWait,
                out var diaLogonTuningWaitAfter);

            //default
            if (_diaLogonBatchSize < -1) _diaLogonBatchSize = -1;
            if (_diaLogonBatchWait < -1) _diaLogonBatchWait = 0;

            _logManager.WriteDebug("DiaLogonTuning=" + diaLogonTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}", _diaLogonBatchSize, _diaLogonBatchWait));


            var diaLogoffTuning = _flexAppDiaSettings.DiaLogoffTuning;
            // The logoff tuning keeps only batch size and batch wait; the discards take the other
            // two values.
            TranslateTuning(diaLogoffTuning, out _, out _diaLogoffBatchSize, out _diaLogoffBatchWait, out _);

            //default
            if (_diaLogoffBatchSize < -1) _diaLogoffBatchSize = -1;
            if (_diaLogoffBatchWait < -1) _diaLogoffBatchWait = 0;

            _logManager.WriteDebug("DiaLogoffTuning=" + diaLogoffTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}", _diaLogoffBatchSize, _diaLogoffBatchWait));
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual List<Package> GatherPackages(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash) {
            var packages = new List<Package>();
            var count = 0;
            var windowsId = WindowsIdentity.GetCurrent();
            var windowsUser = new NTAccount(windowsId.Name);
            var identity = windowsUser.Translate(typeof(SecurityIdentifier));
            var mySid = identity.ToString();
            foreach (var flexAppDia in flexAppDias) {
                foreach (var flexAppPackage in flexAppDia.FlexAppPackages) {
                    var package = new Package();
                    // The base name without extension, reused for the .package.xml, .package.ico
                    // and child-<name> file names.
                    var vhdName = Path.GetFileNameWithoutExtension(flexAppPackage.FlexAppPackage.VhdName);
                    package.ParentVhdFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, flexAppPackage.FlexAppPackage.VhdName);
                    package.RemoteParentVhdFile = package.ParentVhdFile;
                    package.PackageXmlFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, vhdName + ".package.xml");
                    package.PackageIcoFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, vhdName + ".package.ico");
                    
                    // Adding in Secondary paths support for parent vhd, package xml file and package icon
                    package.ParentVhdFile = _secondaryPath.GetAccessibleFile(package.ParentVhdFile, "ParentVhdFile");
                    package.PackageXmlFile = _secondaryPath.GetAccessibleFile(package.PackageXmlFile, "PackageXmlFile");
                    package.PackageIcoFile = _secondaryPath.GetAccessibleFile(package.PackageIcoFile, "PackageIcoFile");

                    package.ParentVhdFileNameMd5 = _hashManager.HashString(package.ParentVhdFile);
                    package.ChildVhdDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder, package.ParentVhdFileNameMd5);
                    // The child disk keeps the parent's format: a parent ending in .vhdx, in any
                    // case, gives child-<name>.vhdx, and anything else gives .vhd. The child
                    // directory and mount directory are keyed by the hash of the resolved
                    // ParentVhdFile.
                    var ext = package.ParentVhdFile.EndsWith(".vhdx", StringComparison.InvariantCultureIgnoreCase) ? ".vhdx" : ".vhd";
                    package.ChildVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, "child-" + vhdName + ext);
                    package.UserTokenFile = _fileSystem.Path.Combine(package.ChildVhdDir, mySid + ".token");
                    package.LocalPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir, vhdName + ".package.ico");
                    package.UseJitRaw = flexAppPackage.UseJit;
                    package.UseJitCalcuated = false;
                    package.PackageXml = null;
                    package.UseCacheMode = flexAppPackage.FlexAppPackage.UseCacheMode;
                    package.ChildMountDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, package.ParentVhdFileNameMd5);
                    package.BulkMountDir = _fileSystem.Path.Combine(_fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, iniFileNameAndPathHash), count.ToString());
                    package.PackageType = (PackageType)flexAppPackage.FlexAppPackage.PackageType;
                    package.IsPackageAlreadyInstalled = Directory.Exists(package.ChildMountDir) || Directory.Exists(package.BulkMountDir);
                    // A package counts as already installed when either of its mount directories
                    // exists from earlier. The pre-logon teardown in Logon selects packages by
                    // this flag.
                    packages.Add(package);
                }
                // count advances once per dia, not per package, so every package of a dia shares
                // one bulk directory. For example, dias with 3 and 2 packages get <hash>\0 for the
                // first three and <hash>\1 for the other two.
                count++;
            }

            return packages;
        }

        /**
         * REFACTORED
         * in the case that the package xml is cloud, we'll want to get the info from the package xml
         * and download it locally as the xml serializer uses the streamreader which does not
         * work with cloud areas and the downloaded package xml is needed to acquire all related vhds
         * to the package
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void GetCloudPackageXmls(List<Package> packages) {
            foreach (var package in packages) {
                try {
                    if (_fileSystem.Path.IsCloud(package.ParentVhdFile)) {
                        _logManager.WriteDebug("GetCloudPackageXmlsL: Cloud package type detected; vhd path : " + package.ParentVhdFile);

                        // The file name is taken after the last separator once forward slashes are
                        // turned into backslashes, so "bucket/dir/app.package.xml" becomes
                        // ChildVhdDir\app.package.xml.
                        var localXMLFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                            package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.Ordinal) +
                                1));
                        if (File.Exists(localXMLFile)) {
                            _logManager.WriteDebug("GetCloudPackageXmls: file already exists locally; nothing to download from the cloud.");
                            package.PackageXmlFile = localXMLFile;
                            continue;
                        }
                        
                        package.PackageXmlFile = Framework.Sys.Io.PathUtil.FixCloudPathIdentifier(package.PackageXmlFile);
                        // A configured SAS URI switches the Azure file system to SAS mode and
                        // re-applies its credentials before any download.
                        if (!string.IsNullOrEmpty(_azureCredential.AzureSasUri)) {
                            _logManager.WriteDebug("setting azure use sas to true");
                            _azureConfiguration.UseSas = true;
                            _fileSystem.AzureFileSystem.Credentials(_azureCredential, _azureConfiguration);
                        }
                        // PackageXmlFile is redirected to the local path even when
                        // DownloadRemoteFile found nothing; GatherPackageXmls then fails to
                        // deserialize that path and skips the package.
                        DownloadRemoteFile(localXMLFile, package.PackageXmlFile);
                        package.PackageXmlFile = localXMLFile;
                    }
                } catch (Exception e) {
                    _logManager.WriteWarning("GetCloudPackageXmls: Error with " + package.ParentVhdFile + ": " + e.GetType().Name + " " + e.Message +
                        ", will not gather cloud xml");
                }
            }
        }
        
        /**
         * REFACTORED
         * must be run after the playback dir has been created
         * must be run after the parentVhdFile has been determined as final
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void GetCloudPackages(List<Package> packages) {
            foreach (var package in packages) {
                try {
                    //If we have a cloud-based package, download the associated package retrieval files
                    if (_fileSystem.Path.IsCloud(package.ParentVhdFile)) {

                        _logManager.WriteDebug(
                            string.Format("Cloud package type ({0}) detected; vhd path : {1}", package.PackageType,
                                package.ParentVhdFile));

                        if (!string.IsNullOrEmpty(_azureCredential.AzureSasUri)) {
                            _logManager.WriteDebug("setting azure use sas to true");
                            _azureConfiguration.UseSas = true;
                            _fileSystem.AzureFileSystem.Credentials(_azureCredential, _azureConfiguration);
                        }

                        // Cloud downloads also search the secondary paths; the cache-mode branch
                        // below passes false and searches only the primary path.
                        var localXMLFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                            package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));

                        if (!File.Exists(localXMLFile)) {
                            DownloadRemoteFile(localXMLFile, package.PackageXmlFile);
                        }

                        var localIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                            package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));

                        if (!File.Exists(localIcoFile)) {
                            DownloadRemoteFile(localIcoFile, package.PackageIcoFile);
                        }

                        // ParentVhdFile becomes a local path in ChildVhdDir even though only the
                        // XML and icon were copied. CreateShadows later registers a shadow for
                        // this local path unless a non-empty file already exists there.
                        var localVHDFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                            package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.Ordinal) + 1));

                        package.ParentVhdFile = localVHDFile;
                        package.PackageXmlFile = localXMLFile;
                        package.PackageIcoFile = localIcoFile;

                        // Without a local XML the package keeps its rewritten paths but no
                        // PackageXml, so CreateShadows skips it and CalcuatePackagesUseJit treats
                        // it as non-JIT.
                        if (!File.Exists(package.PackageXmlFile)) {
                            _logManager.WriteWarning("Could not locate a valid local PackageXml file (" + package.PackageXmlFile +
                                ")");
                            continue;
                        }

                        // An already loaded PackageXml is kept rather than read again.
                        if (package.PackageXml == null) {
                            package.PackageXml =
                                PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                        }
                    } else if (package.UseCacheMode) {
                        _logManager.WriteDebug("Cache Mode detected; vhd path : " + package.ParentVhdFile);

                        var localXMLFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                            package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));

                        if (!File.Exists(localXMLFile)) {
                            DownloadRemoteFile(localXMLFile, package.PackageXmlFile, false);
                        }

                        var localIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                            package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));

                        if (!File.Exists(localIcoFile)) {
                            DownloadRemoteFile(localIcoFile, package.PackageIcoFile, false);
                        }

                        var localVHDFile = _fileSystem.Path.Combine(package.ChildVhdDir,
                            package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.Ordinal) + 1));

                        package.ParentVhdFile = localVHDFile;
                        package.PackageXmlFile = localXMLFile;
                        package.PackageIcoFile = localIcoFile;

                        if (!File.Exists(package.PackageXmlFile)) {
                            _logManager.WriteWarning("Could not locate a valid local PackageXml file [cache mode] (" + package.PackageXmlFile +
                                ")");
                            continue;
                        }

                        if (package.PackageXml == null) {
                            package.PackageXml =
                                PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                        }
                    }
                }
                catch (Exception e) {
                    // A failure leaves the package with whatever paths had been rewritten before
                    // the exception, and the loop moves on to the next package.
                    _logManager.WriteWarning("GetCloudPackages: Error with " + package.ParentVhdFile + ": " + e.GetType().Name + " " +
                        e.Message);
                }
            }
        }

        /**
         * REFACTORED
         * attempt to download the remote file, optionally checking the 
         * secondary paths
         */
        [LogAttribute(Args = true)]
        protected virtual void DownloadRemoteFile(string localFilePath, string filePathFromPackage, bool checkSecondaryLocation = true) {


            var remoteFileExists = false;
            try {
                // An exception from the remote existence check, such as a credential problem, is
                // treated as the file being absent.
                remoteFileExists = _fileSystem.File.Exists(filePathFromPackage);
            } catch {
                _logManager.WriteDebug("Calling Exists for " + filePathFromPackage + " failed: check credentials.");
            }

            _logManager.WriteDebug(string.Format("remoteFileExists : {0}", remoteFileExists));

            if (remoteFileExists) {
                _logManager.WriteDebug("File exists remotely: downloading now");
                _fileSystem.File.Download(filePathFromPackage, localFilePath);
                return;
            }

            if (checkSecondaryLocation) {
                _logManager.WriteDebug("Target file " + filePathFromPackage + " not found.  Attempting secondary paths");
                var secondaryPathsPackageXmlFile = _secondaryPath.Get(filePathFromPackage);

                // Secondary paths are tried in the order returned, and the loop stops at the first
                // one that exists and is downloaded.
                if ((secondaryPathsPackageXmlFile != null) && (secondaryPathsPackageXmlFile.Count > 0)) {
                    foreach (var remoteFile in secondaryPathsPackageXmlFile) {
                        _logManager.WriteDebug("Attempting to find target file at secondary path " + remoteFile);
                        var secondaryFileExists = false;
                        try {
                            secondaryFileExists = _fileSystem.File.Exists(remoteFile);
                        } catch {
                            _logManager.WriteDebug("Calling Exists for " + remoteFile + " failed: check credentials.");
                        }
                        if (secondaryFileExists) {
                            _logManager.WriteDebug("Target file found at secondary path " + remoteFile);
                            _fileSystem.File.Download(remoteFile, localFilePath);
                            break;
                        }
                    }
                } else {
                    _logManager.WriteDebug("There are no secondary paths available to search.");
                }

            _logManager.WriteDebug("Finished looking for target file " + filePathFromPackage + " using secondary paths");
                return;
            }

            // Reached only when secondary paths are not searched and the primary file was missing.
            _logManager.WriteDebug("Target file " + filePathFromPackage + " not found.");
        }
        
        /**
         * REFACTORED
         * create a shadow file for the remote vhd if it doesnt
         * already exist othewrise skip
         */
        [LogAttribute]
        protected virtual void CreateShadowForDisk(string remoteVhdPath, Package package) {
            var isShadowAlreadyExists = false;
            var key = string.Empty;
            // A shadow that already pairs this local path with this remote key is reused. The key
            // comes from parsing the remote path, and account and container are parsed only for
            // that match.
            var shadowedVhds = _brisatecContainerService.GetShadowedVhds();
            if (shadowedVhds.Count > 0) {
                string
                    account = string.Empty,
                    container = string.Empty;

                _fileSystem.Path.Parse(remoteVhdPath, out account, out container, out key);

                if (shadowedVhds.Any(
                    existingShadow =>
                        existingShadow.LocalPath == package.ParentVhdFile && existingShadow.RemotePath == key))
                    isShadowAlreadyExists = true;
            }

            if (isShadowAlreadyExists) {
                _logManager.WriteDebug("Found existing shadow for " + package.ParentVhdFile + "; Will not create a new shadow.");
                return;
            }

            DiskShadow diskShadow;
            var secondaryPathsPackageXmlFile = _secondaryPath.Get(remoteVhdPath);

            //If Secondary Paths are available, create a shadow file with all itterators
            if ((secondaryPathsPackageXmlFile != null) && (secondaryPathsPackageXmlFile.Count > 0)) {
                _logManager.WriteDebug("Creating a list of secondary path information...");
                diskShadow = new DiskShadow {
                    Kind = "Composite",
                    LocalPath = package.ParentVhdFile
                };

                var primaryBackingDetected = false;
                // The primary backing is built before its existence check, so it can be appended
                // last if the primary file is missing.
                var primaryBacking = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
                var primaryFileExists = false;
                try {
                    primaryFileExists = _fileSystem.File.Exists(remoteVhdPath);
                } catch {
                    _logManager.WriteDebug("Calling Exists for " + remoteVhdPath + " failed: check credentials.");
                }
                if (primaryFileExists) {
                    _logManager.WriteDebug("Primary Backing exists at " + remoteVhdPath);
                    diskShadow.BackingList.Add(primaryBacking);
                    primaryBackingDetected = true;
                }

                // primaryIsFirst tracks whether the list already has a first choice; the first
                // existing secondary takes index 0 only when the primary was not found.
                var primaryIsFirst = primaryBackingDetected;

                foreach (var remoteFile in secondaryPathsPackageXmlFile) {
                    // Secondary backings get an empty local path, since the composite shadow
                    // itself carries the local path.
                    var backing = CreateDiskShadowData(remoteFile, string.Empty, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
                    _logManager.WriteDebug("Secondary path -" + remoteFile + " for " + package.ParentVhdFile + " getting added...");
                    if (backing != null) {
                        _logManager.WriteDebug("Shadow data successfully created for " + backing.RemotePath);
                        var secondaryExists = false;
                        try {
                            secondaryExists = _fileSystem.File.Exists(remoteFile);
                        } catch {
                            _logManager.WriteDebug("Calling Exists for " + remoteFile + " failed: check credentials.");
                        }
                        if (secondaryExists) {
                            // For example, with the primary missing and secondaries S1 missing, S2
                            // present and S3 present, the list becomes [S2, S3, primary]. With the
                            // primary present it becomes [primary, S2, S3]. Secondaries that do
                            // not exist are never added.
                            if (primaryIsFirst == false) {
                                _logManager.WriteDebug("Adding Secondary backing (" + remoteFile + ") as first choice due to missing primary backing");
                                primaryIsFirst = true;
                                diskShadow.BackingList.Insert(0, backing);
                            } else {
                                diskShadow.BackingList.Add(backing);
                            }
                        }
                    }
                }

                // The primary backing is always included, placed last when it was not found at
                // build time.
                if (!primaryBackingDetected) {
                    diskShadow.BackingList.Add(primaryBacking);
                }

            } else //No secondary Path
            {
                diskShadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
            }

            // Registration happens for the current session id taken from LoadSessionId.
            _brisatecContainerService.CreateShadowVhd(diskShadow, _sessionId);
        }

        /**
        * REFACTORED
        * create shadows for packages that should be shadowed
        */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void CreateShadows(List<Package> packages) {
            foreach (var package in packages) {
                try {
                    // The check uses RemoteParentVhdFile because GetCloudPackages has already
                    // replaced ParentVhdFile with a local path.
                    if (_fileSystem.Path.IsCloud(package.RemoteParentVhdFile)) {
                        
                        _logManager.WriteDebug("IsCloud : true for package '" + package.ParentVhdFile + "'");

                        // The shadow needs PackageXml.DateModified, so a package whose XML could
                        // not be loaded gets no shadow.
                        if (package.PackageXml == null)
                        {
                            _logManager.WriteWarning("no package xml means no shadow will be created!!!, skipping");
                            continue;
                        }
                        //if the parent vhd file is already present then there is no need to setup a shadow file
                        if (File.Exists(package.ParentVhdFile) && new FileInfo(package.ParentVhdFile).Length > 0) {
                            _logManager.WriteDebug("?shadow? vhd file '" + package.ParentVhdFile + "' already exists and is not zero size, skipping");
                            continue;
                        }

                        //fix for legacy code use, do not remove or upset this work with a new type of logic
                        var remoteVHDPath = package.RemoteParentVhdFile.Replace(@"\", "/");

                        // The path passed on uses forward slashes throughout before it is parsed
                        // into account, bucket and key.
                        CreateShadowForDisk(remoteVHDPath, package);
                    } else if (package.UseCacheMode) {
                        _logManager.WriteDebug("UseCacheMode : true for package '" + package.ParentVhdFile + "'");

                        if (package.PackageXml == null)
                        {
                            _logManager.WriteWarning("no package xml means no shadow will be created!!!, skipping");
                            continue;
                        }

                        //if the parent vhd file is already present then there is no need to setup a shadow file
                        if (File.Exists(package.ParentVhdFile) && new FileInfo(package.ParentVhdFile).Length > 0) {
                            _logManager.WriteDebug("?shadow? vhd file '" + package.ParentVhdFile + "' already exists and is not zero size, skipping");
                            continue;
                        }

                        // Cache-mode packages get a "cifs" shadow from the remote file path to the
                        // local ParentVhdFile. The four leading arguments are empty and the XML's
                        // DateModified is passed as the last argument.
                        _brisatecContainerService.CreateShadowVhd(
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            string.Empty,
                            package.RemoteParentVhdFile,
                            "cifs",
                            package.ParentVhdFile,
                            _sessionId,
                            package.PackageXml.DateModified);
                    }
                    else {
                        _logManager.WriteDebug("UseCacheMode : false && IsCloud : false, so no shadow will be created.");
                    }
                } catch (Exception e) {
                    _logManager.WriteWarning("GetCloudPackages: Error with " + package.ParentVhdFile + ": " + e.GetType().Name + " " +
                        e.Message);
                }
            }
        }
        
        /// <summary>
        /// Creates and formats the data for shadow file creation
        /// so it can be easily used by the various method calls
        /// that may need it
        /// </summary>
        /// <param name="pathToShadow"></param>
        /// <param name="localPath"></param>
        /// <param name="lastModified"></param>
        /// <param name="isLwCloud"></param>
        /// <returns>Shadow DiskShadow object with proper data</returns>
        private DiskShadow CreateDiskShadowData(string pathToShadow, String localPath, DateTime lastModified, bool isLwCloud = false) {
            string
                    bucket = string.Empty,
                    key = string.Empty,
                     region;
            var retShadow = new DiskShadow();
            {
                 string
                     account;
                // Only the bucket or container and the key are used from the parse; the account
                // value is discarded.
                _fileSystem.Path.Parse(pathToShadow, out account, out bucket, out key);
                region = _fileSystem.Directory.GetRegion(pathToShadow);
            }
            retShadow.Region = region;
            retShadow.RemotePath = key;
            retShadow.LocalPath = localPath;
            retShadow.LastModifiedTicks = lastModified.ToUniversalTime().Ticks;

            if (_fileSystem.Path.IsS3(pathToShadow)) {
                // LwCloud packages on S3 use the application credentials from the LwCloud class;
                // all other S3 packages use the configured S3 credential.
                if(isLwCloud) {
                    retShadow.AwsAccessKey = Common.Credential.LwCloud.AppCredentials.AccessKey;
                    retShadow.AwsSecretKey = Common.Credential.LwCloud.AppCredentials.SecretKey;
                } else {
                    retShadow.AwsAccessKey = _s3Credential.AccessKey;
                    retShadow.AwsSecretKey = _s3Credential.SecretKey;
                }

                retShadow.Kind = "s3";
                retShadow.BucketName = bucket;
                retShadow.AwsServiceUrl = _s3Configuration.ServiceUrl;
            }
            else if (_fileSystem.Path.IsAzure(pathToShadow)) {
                // A SAS URI is rewritten by SasUri into a container-listing form for this
                // container, with a null key; otherwise a connection string is built from the
                // account name, account key and endpoint suffix.
                if (!string.IsNullOrEmpty(_azureCredential.AzureSasUri)) {
                    _logManager.WriteDebug("sending create shadow the sas url instead of account name and key");
                    retShadow.AzureCredential = SasUri(_azureCredential.AzureSasUri, bucket, null);
                }
                else {
                    retShadow.AzureCredential = "DefaultEndpointsProtocol=https;AccountName=" + _azureCredential.AccountName + ";AccountKey=" + _azureCredential.AccountKey + ";EndpointSuffix=" + _azureConfiguration.EndpointSuffix;
                }
                
                retShadow.Kind = "azureBlob";
                retShadow.AzureBlobContainerName = bucket;
                retShadow.AzureEndpointSuffix = _azureConfiguration.EndpointSuffix;
            }
            else if (_fileSystem.Path.IsGoogle(pathToShadow)) {
                // The Google credential JSON is UTF-8 encoded and then Base64 encoded before it is
                // handed to the container service.
                var gCredBytes = System.Text.Encoding.UTF8.GetBytes(_googleCredential.CredentialsJson);
                var gCredBase64 = Convert.ToBase64String(gCredBytes);
                retShadow.GoogleCredentialJson = gCredBase64;
                retShadow.Kind = "googlecloud";
                retShadow.BucketName = bucket;
            } 
            else if(_fileSystem.Path.IsCloud(pathToShadow) == false)
                retShadow.Kind = "cifs";

            return retShadow;
        }
        /// <summary>
        /// Splices a container, and optionally a blob key, into a SAS URI. For example, "A?B" with
        /// container "c" and no key gives "Ac?restype=container&amp;comp=list&amp;B", and with key
        /// "k" gives "Ac/k?B". The container is appended directly to the part before "?", so that
        /// part must already end with a slash for a valid path. An empty URI or empty container is
        /// returned unchanged.
        /// </summary>
        protected string SasUri(string initialSasUri, string container, string key) {

            if (string.IsNullOrEmpty(initialSasUri)) {
                return initialSasUri;
            }

            if (string.IsNullOrEmpty(container)) {
                return initialSasUri;
            }
            
            var split = initialSasUri.Split(new[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
            
            // Anything other than exactly one "?" separating two non-empty parts throws
            // ArgumentException.
            if(split.Length != 2) throw new ArgumentException("unexpected initialSasUri " + initialSasUri);

            var usedSasUri = string.IsNullOrEmpty(key) 
                ? split[0] + container + "?restype=container&comp=list&" + split[1] 
                : split[0] + container + "/" + key + "?" + split[1];
            _logManager.WriteDebug("using initialSasUri=" + MaskSasUri(initialSasUri));
            _logManager.WriteDebug("using usedSasUri=" + MaskSasUri(usedSasUri));
            return usedSasUri;
        }

        /// <summary>
        /// Keeps the URI text before the first "sig=" and replaces everything from there to the end
        /// with "sig=XXX", so later query parameters are dropped from the log text as well.
        /// </summary>
        static string MaskSasUri(string sasUri)
        {
            var index = sasUri.IndexOf("sig=", StringComparison.Ordinal);
            return sasUri.Substring(0, index) + "sig=XXX";
        }


        /**
         * REFACTORED
         * determines if a package should use jit or not
         * no jit ==> default or older RenvetorV1 vhd
         * link data is added in package xml by server
         * jit ==> must have link data
         */
        [LogAttribute]
        protected virtual void CalcuatePackagesUseJit(List<Package> packages, bool logon) {
            foreach (var package in packages) {
                try {
                    if (package.UseJitRaw == false) {
                        package.UseJitDebugMessage = "UseJit == false, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    if (File.Exists(package.PackageXmlFile) == false) {
                        //after cloud xml download the file will be stored in the playback dir
                        package.UseJitDebugMessage = "package.xml does not exist, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    // This check runs only during logon, so a package already mounted from an
                    // earlier logon keeps replaying from its existing mount instead of switching
                    // to JIT.
                    if (logon && Directory.Exists(package.ChildMountDir)) {
                        bool childMountDirIsEmpty;
                        try {
                            childMountDirIsEmpty = Directory.GetFiles(package.ChildMountDir).Length == 0 &&
                                Directory.GetDirectories(package.ChildMountDir).Length == 0;
                        }
                        catch {
                            // A directory that cannot be listed counts as not empty, which makes
                            // the package non-JIT.
                            childMountDirIsEmpty = false;
                        }
                        if (childMountDirIsEmpty == false) {
                            //flexappdia mounts are read only, so the contents of the directory wont change until logoff
                            package.UseJitDebugMessage = "child mount directory is not empty, will not use jit";
                            package.UseJitCalcuated = false;
                            continue;
                        }
                    }

                    package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);

                    // The XML is deserialized again here even if GetCloudPackages loaded it, and
                    // the result stays on the package for JitPlayback and ReverseJitPlayback.
                    if (package.PackageXml.Links == null || package.PackageXml.Links.Count < 1) {
                        package.UseJitDebugMessage = "package.xml contains no link data, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    package.UseJitCalcuated = true;
                }
                catch (Exception e) {
                    // A failure here ends as a non-JIT package rather than an exception, so logon
                    // continues through the mount-and-replay path.
                    var msg = "CalcuatePackagesUseJit Error with " + package.PackageXmlFile + ": " + e.GetType().Name + " " + e.Message + ", will not use jit";
                    _logManager.WriteWarning(msg);
                    package.UseJitDebugMessage = msg;
                    package.UseJitCalcuated = false;
                }
            }
        }

        /**
         * REFACTORED
         */
        [LogAttribute]
        protected virtual List<PackageXml> GatherPackageXmls(IList<FlexAppDia> flexAppDias,
            string iniFileNameAndPathHash) {
            var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            GetCloudPackageXmls(packages);
            var packageXmls = new List<PackageXml>();
            foreach (var package in packages) {
                try {
                    packageXmls.Add(PackageXmlSerializer.Deserialize(package.PackageXmlFile));
                }
                catch (Exception e) {
                    _logManager.WriteWarning("GatherPackageXmls Error with " + package.PackageXmlFile + ": " + e.GetType().Name + " " +
                        e.Message + ", will not gather xml");
                }
            }

            return packageXmls;
        }
        
        /**
         * REFACTORED
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ReplayPackage(Package package) {
            if (package.UseJitCalcuated) {
                var sessionid = _sessionId;
            
                // Without a session lock (single-user setup or the client service's user),
                // JitPlayback receives -1 instead of the current session id.
                if (GetSessionLock() == false) {
                    sessionid = -1;
                }

                var packageIcoFile = package.PackageIcoFile;

                var packageIcoFileExists = false;
                try {
					packageIcoFileExists = _fileSystem.File.Exists(package.PackageIcoFile);
                } catch {
                    _logManager.WriteDebug("Calling Exists for " + package.PackageIcoFile + " failed: check credentials.");
                }
                // With the photon agent installed, a remote icon is copied to LocalPackageIcoFile
                // and that copy is passed on. The copy is skipped when PackageIcoFile already
                // equals the local path, as it does after GetCloudPackages redirected a cloud or
                // cache-mode package.
                if (_isPhotonAgentServiceInstalled && packageIcoFileExists) { 
                        _logManager.WriteDebug("photonagent detected, determining whether or not to copy ico file local");

                        _logManager.WriteDebug("package.PackageIcoFile      : " + package.PackageIcoFile);
                        _logManager.WriteDebug("package.LocalPackageIcoFile : " + package.LocalPackageIcoFile);

                        //if it's already local, no need to copy
                        if (package.PackageIcoFile != null && package.PackageIcoFile.Equals(package.LocalPackageIcoFile, StringComparison.OrdinalIgnoreCase)) {

                            _logManager.WriteDebug("photonagent detected, but ico file is already local, no need to copy");
                        }
                        else {

                            _logManager.WriteDebug("photonagent detected, copying ico file local");
                            _fileSystem.File.Copy(package.PackageIcoFile, package.LocalPackageIcoFile, true);
                            packageIcoFile = package.LocalPackageIcoFile;
                        }
                }

                // A missing or unreachable icon is replaced by the running executable's path, so
                // JitPlayback always receives an existing file.
                if (packageIcoFileExists == false) {
                    //in the event that the nonexistant file is going to cause an issue, always assume a non null value to prevent it
                    var processFileName = Process.GetCurrentProcess().MainModule.FileName;
                    _logManager.WriteWarning("could not find package ico file, passing default as " + processFileName);
                    packageIcoFile = processFileName;
                }

                try {
                    // Up to 10 attempts. The delay is 4000 ms plus Random.Next(1, 2000), which
                    // falls between 4001 and 5999 ms and is drawn once for the whole retry.
                    Retry.Action(_logManager, 10, 4000+(new Random().Next(1,2000)), true, () => {
						_brisatecContainerService.JitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir, package.ChildVhdFile,
							packageIcoFile, 
							sessionid);
					});
                }
                catch {
                    // When the retries end in an exception, the package is switched to non-JIT and
                    // handled like any other package: its child disk is mounted and its mount
                    // directory replayed.
                    _logManager.WriteWarning("jitplayback threw an error, will attempt regular playback");
                    package.UseJitCalcuated = false;
                    MountChildVhd(package);
                    ReplayDirectory(package.ChildMountDir);
                    return;
                }
                
                return;
            }
            // Non-JIT packages replay from their own child mount directory; ReplayDirectory
            // returns at once if the directory does not exist.
            ReplayDirectory(package.ChildMountDir);
        }

        /**
         * REFACTORED
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ReversePackage(Package package) {
            if (package.UseJitCalcuated) {
                try {
                    _brisatecContainerService.ReverseJitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir, package.ChildVhdFile,
                        package.PackageIcoFile);
                }
                catch (WebException e) {
                    _logManager.WriteDebug("ReverseJitPlayback exception " + e.GetType().Name + " " + e.Message);
                }
            }

            ReverseDirectory(package.ChildMountDir);
        }

        /**
         * REFACTORED
         *  this is first strategy,
         *  it replays the bulkmount dir directly
         *  all package files must be in root
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ReplayPackagesInBulkFromRoot(List<Package> packages) {
            var bulkMountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, bulkMountDirs, s => {
                try {
                    ReplayDirectory(s);
                }
                catch (Exception e) {
                    _logManager.WriteWarning("ReplayDirectory: Error with " + s + ": " + e.GetType().Name + " " + e.Message);
                }
            });

            if (_diaReplayWaitAfter > 0) {
                Thread.Sleep(_diaReplayWaitAfter);
            }
        }

        /**
         * REFACTORED
         *  this is first strategy,
         *  it replays the bulkmount and trys to determine the sub dirs
         *  based on the folders found in the bulkmount dir
         *  all package files must be in the first subdir
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ReplayPackagesInBulkFromSubDir(List<Package> packages) {
            var mountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList()
                .SelectMany(GetMountDirs).ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, mountDirs, s => {
                try {
                    ReplayDirectory(s);
                }
                catch (Exception e) {
                    _logManager.WriteWarning("ReplayDirectory: Error with " + s + ": " + e.GetType().Name + " " + e.Message);
                }
            });

            if (_diaReplayWaitAfter > 0) {
                Thread.Sleep(_diaReplayWaitAfter);
            }
        }

        /**
         * REFACTORED
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ReversePackagesInBulk(List<Package> packages) {
            var mountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList()
                .SelectMany(GetMountDirs).ToList();
            ForEach(_diaReverseBatchSize, _diaReverseBatchWait, mountDirs, ReverseDirectory);
            if (_diaReverseWaitAfter > 0) {
                Thread.Sleep(_diaReverseWaitAfter);
            }
        }

        /**
         * REFACTORED
         */
        [LogAttribute(Level = MessageLevel.Info, Args = true)]
        protected virtual void ReplayDirectory(string dir) {
            if (Directory.Exists(dir) == false) {
                _logManager.WriteDebug("dir does not exist, will not replay");
                return;
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            _playerExeCommand.ReplayAsync(dir, GetSessionLock());
            stopWatch.Stop();
            lock (_replayTimes) _replayTimes.Add(new Tuple<string, float>(dir, stopWatch.ElapsedMilliseconds));
        }

        /**
         * REFACTORED
         * errors on reverse are common and not a good reason to break the sequence
         */
        [LogAttribute(Level = MessageLevel.Info, Args = true)]
        protected virtual void ReverseDirectory(string dir) {
            if (Directory.Exists(dir) == false) {
                _logManager.WriteDebug("dir does not exist, will not reverse");
                return;
            }

            TryWarn(() => { _playerExeCommand.Reverse(dir); });
        }

        /**
         * REFACTORED
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void HardReverse(bool realLogoff) {

            _logManager.WriteDebug(string.Format("realLogoff                 : {0}", realLogoff));
            _logManager.WriteDebug(string.Format("_isMultiUserEnv            : {0}", _isMultiUserEnv));
            _logManager.WriteDebug(string.Format("_isClientServiceInstalled  : {0}", _isClientServiceInstalled));
            _logManager.WriteDebug(string.Format("_isUserSameAsClientService : {0}", _isUserSameAsClientService));

            if ((realLogoff == false)) {
                _logManager.WriteDebug("realLogoff == false, skipping dia hard reset");
                return;
            }

            if (_isMultiUserEnv) {
                _logManager.WriteDebug("_isMultiUserEnv == true, skipping dia hard reset");
                return;
            }

            if (_settingsManager.DiaDisableHardReverse) {
                _logManager.WriteDebug("DiaDisableHardReverse == true, skipping dia hard reset");
                return;
            }

            // The value is compared as the string "1", so any other content, or a missing value,
            // lets the reset go ahead.
            var pdUseContainerService = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity", "Pdusecontainerservice");
            _logManager.WriteDebug("pdusecontainerservice      : " + pdUseContainerService);
            if (pdUseContainerService == "1") {
                _logManager.WriteDebug("pdusecontainerservice == 1, skipping dia hard reset");
                return;
            }

            if(_isClientServiceInstalled == false) {
                _logManager.WriteDebug("_isClientServiceInstalled == false, restarting container service");
                _prouNetCmdService.RestartContainerService();
            } else {
                if (_isUserSameAsClientService) {
                    _logManager.WriteDebug("_isUserSameAsClientService == true, skipping");
                }
                else {
                    _logManager.WriteDebug("_isUserSameAsClientService == false, restarting prou client service and container service");
                    _prouNetCmdService.RestartClientAndContainerServices();
                }
            }
        }

        [LogAttribute]
        protected virtual List<string> GetMountDirs(string bulkMountDir) {
            var bulkMountDirs = new List<string>();

            if (Directory.Exists(bulkMountDir) == false) {
                return bulkMountDirs;
            }

            foreach (var directory in Directory.GetDirectories(bulkMountDir)) {
                var info = new DirectoryInfo(directory);
                if ((info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
                    _logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + directory);
                    continue;
                }

                if (directory.Contains("!!!!!")) {
                    _logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + directory);
                    continue;
                }

                // The test is on the full path, so a bulk directory path that itself contains
                // "UTC" maps every subfolder back to that directory.
                if (directory.Contains("UTC")) {
                    bulkMountDirs.Add(Directory.GetParent(directory).FullName);
                }
                else {
                    bulkMountDirs.Add(directory);
                }
            }

            bulkMountDirs = bulkMountDirs.Distinct().ToList();

            return bulkMountDirs;
        }

        /// <summary>
        /// Returns true only in a multi-user setup when the current user is not the client
        /// service's user; every other combination returns false.
        /// </summary>
        private bool GetSessionLock() {
            var sessionLock = _isMultiUserEnv;
            if (_isUserSameAsClientService) {
                sessionLock = false;
            }

            return sessionLock;
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void MountChildVhd(Package package) {
            if (Directory.Exists(package.ChildMountDir)) {
                _logManager.WriteDebug("child mount dir already exists, will not mount");
                return;
            }

            if (package.UseJitCalcuated) {
                _logManager.WriteDebug("package is jit, no need to mount");
                return;
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            if (Directory.Exists(package.ChildMountDir) == false) {
                Directory.CreateDirectory(package.ChildMountDir);
            }

            //use diskpart method of mounting vhds
            if (_useDiskPart) {
                // The disk-part path's unmount action swallows its own errors.
                Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                    () => {
                        _vhdExeCommandV2.Mount(package.ChildVhdFile, package.ChildMountDir);
                    },
                    () => {
                        try {
                            _vhdExeCommandV2.Unmount(package.ChildVhdFile);
                        } catch {
                            // eat exception because unmount success not required
                        }
                    });
            }
            else {
                // The V1 path mounts with the configured mount timeout, and its unmount action is
                // not wrapped.
                Retry.Action(_logManager, 5, SleepBetweenTriesInMs, true,
                    () => {
                        _vhdExeCommand.Mount(package.ChildVhdFile, package.ChildMountDir,
                            _settingsManager.FlexAppVhdMountTimeoutMs);
                    },
                    () => {
                        _vhdExeCommand.Unmount(package.ChildVhdFile);
                    });
            }

            stopWatch.Stop();
            // Timings are keyed by the parent VHD's file name, not the child path.
            lock (_mountTimes) _mountTimes.Add(new Tuple<string, float>(Path.GetFileName(package.ParentVhdFile), stopWatch.ElapsedMilliseconds));
        }

        [LogAttribute(Args = true)]
        protected virtual void DeleteRecycleBin(string mountDir) {
            var directories = Directory.GetDirectories(mountDir);
            _logManager.WriteDebug("directories=");
            foreach (var directory in directories) {
                _logManager.WriteDebug("   " + directory);
                var info = new DirectoryInfo(directory);
                if ((info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
                    _logManager.WriteDebug("   deleting hidden directory");
                    try {
                        Directory.Delete(directory, true);
                    } catch (Exception e) {
                        _logManager.WriteDebug("   error attempting to delete hidden directory " + e.GetType().Name + " " + e.Message);
                    }
                }
                else {
                    _logManager.WriteDebug("   skipping directory");
                }
            }
        }


        [LogAttribute(Args = true)]
        protected virtual void EmptyRecycleBin(string mountDir) {
            try {
                SHEmptyRecycleBin(IntPtr.Zero, mountDir, RecycleFlag.SHERB_NOCONFIRMATION | RecycleFlag.SHERB_NOPROGRESSUI | RecycleFlag.SHERB_NOSOUND);
            }
            catch (Exception e) {
                _logManager.WriteWarning("error emptying mount point recycle bin, " + e.GetType().Name + " " + e.Message);
            }
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void UnmountChildVhd(Package package) {
            if (File.Exists(package.ChildVhdFile) == false) {
                _logManager.WriteDebug("child vhd file does not exist, will not unmount");
                return;
            }

            _vhdExeCommand.Unmount(package.ChildVhdFile);
            TryDelete(package.ChildMountDir, false);
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual List<Package> MountChildVhdsInBulk(List<Package> packages) {
            var successfulPackages = new List<Package>();
            var dict = packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList());
            foreach (var kvp in dict) {
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                var bulkMountDir = kvp.Key;
                var bulkMountDirPackages = kvp.Value;

                // Removing the existing directory first means each bulk directory holds only this
                // run's mounts.
                if (Directory.Exists(bulkMountDir)) {
                    Directory.Delete(bulkMountDir, true);
                }

                Directory.CreateDirectory(bulkMountDir);

                var batches = Batch(bulkMountDirPackages, _diaMountInBulk);
                foreach (var batch in batches) {
                    try {
                        Retry.Action(_logManager, 5, SleepBetweenTriesInMs, true, () => {
                            _vhdExeCommand.Mount(batch.Select(x => x.ChildVhdFile).ToList(), bulkMountDir);
                        },
                        () => {
                            foreach (var package in batch) {
                                _vhdExeCommand.Unmount(package.ChildVhdFile);
                            }
                        });
                        successfulPackages.AddRange(batch);
                    }
                    catch (Exception e) {
                        _logManager.WriteWarning("MountChildVhdsInBulk: Error with " + bulkMountDir + ": " + e.GetType().Name + " " +
                            e.Message);
                        continue;
                    }
                }

                stopWatch.Stop();
                // One timing entry per bulk directory, labelled "bulk : " plus the directory path.
                _mountTimes.Add(new Tuple<string, float>("bulk : " + bulkMountDir, stopWatch.ElapsedMilliseconds));
            }

            if (_diaMountWaitAfter > 0) {
                Thread.Sleep(_diaMountWaitAfter);
            }

            return successfulPackages;
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual List<Package> MountChildVhds(List<Package> packages) {
            var successfulPackages = new List<Package>();
            ForEach(_diaMountBatchSize, _diaMountBatchWait, packages, package =>
            {
                try {
                    MountChildVhd(package);
                }
                catch(Exception e) {
                    _logManager.WriteWarning("MountChildVhds " + package.ParentVhdFile + " " + e.GetType().Name + " " + e.Message);
                    return;
                }
                // The list is shared across parallel ForEach bodies, so each addition takes a
                // lock.
                lock (successfulPackages) successfulPackages.Add(package);
            });

            if (_diaMountWaitAfter > 0) {
                Thread.Sleep(_diaMountWaitAfter);
            }

            return successfulPackages;
        }

        [LogAttribute]
        protected virtual void DeleteBulkMountDirs(List<Package> packages) {
            var bulkMountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();

            foreach (var bulkMountDir in bulkMountDirs) {
                if (Directory.Exists(bulkMountDir)) {
                    TryDelete(bulkMountDir, false);
                }
            }
        }
        
        /**
         * REFACTORED
         */
        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void CreateChildVhd(Package package) {
            if (File.Exists(package.ChildVhdFile)) {
                _logManager.WriteDebug("child vhd file already exists, will not create");
                return;
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            if (Directory.Exists(package.ChildVhdDir) == false) {
                Directory.CreateDirectory(package.ChildVhdDir);
            }
            //use diskpart method of vhd create
            if (_useDiskPart) {
                // JIT packages always use the V3 CreateChild; non-JIT packages use V2 Create on
                // the disk-part path and V1 CreateChild otherwise.
                if (package.UseJitCalcuated) {
                    Retry.Action(_logManager, 5, SleepBetweenTriesInMs, true, () => {
                        _vhdExeCommandV3.CreateChild(package.ParentVhdFile, package.ChildVhdFile);
                    });
                }
                else {
                    Retry.Action(_logManager, 5, SleepBetweenTriesInMs, true, () => {
                        // V2 Create takes the child path first and the parent second, the reverse
                        // of the CreateChild calls.
                        _vhdExeCommandV2.Create(package.ChildVhdFile, package.ParentVhdFile);
                    });
                }
            }
            else {
                if (package.UseJitCalcuated) {
                    Retry.Action(_logManager, 5, SleepBetweenTriesInMs, true, () => {
                        _vhdExeCommandV3.CreateChild(package.ParentVhdFile, package.ChildVhdFile);
                    });
                }
                else {
                    Retry.Action(_logManager, 5, SleepBetweenTriesInMs, true, () => {
                        _vhdExeCommand.CreateChild(package.ParentVhdFile, package.ChildVhdFile);
                    });
                }
            }

            if (File.Exists(package.ChildVhdFile) == false) {
                throw new FileNotFoundException("CreateChildVhd " + package.ChildVhdFile);
            }

            stopWatch.Stop();
            lock (_createChildTimes) _createChildTimes.Add(new Tuple<string, float>(package.ChildVhdFile, stopWatch.ElapsedMilliseconds));
        }

        [LogAttribute]
        protected virtual void DeleteChildVhd(Package package, bool realLogoff) {
            if (realLogoff) {
                if (Directory.Exists(package.ChildVhdDir) == false) {
                    _logManager.WriteDebug("child vhd dir does not exist, will not delete");
                    return;
                }
                TryDelete(package.ChildVhdDir, false);
                return;
            }

            if (File.Exists(package.ChildVhdFile) == false) {
                _logManager.WriteDebug("child vhd file does not exist, will not delete");
                return;
            }
            try {
                File.Delete(package.ChildVhdFile);
            } catch {
                _logManager.WriteWarning("unable to delete file");
            }
            _logManager.WriteDebug("realLogoff == false, keeping child vhd dir");
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual List<Package> CreateChildVhds(List<Package> packages) {
            var successfulPackages = new List<Package>();

            ForEach(_diaCreateChildBatchSize, _diaCreateChildBatchWait, packages, package =>
            {
                try {
                    CreateChildVhd(package);
                }
                catch(Exception e) {
                    _logManager.WriteWarning("CreateChildVhds " + package.ParentVhdFile + " " + e.GetType().Name + " " + e.Message);
                    return;
                }
                lock (successfulPackages) successfulPackages.Add(package);
            });

            if (_diaCreateChildWaitAfter > 0) {
                Thread.Sleep(_diaCreateChildWaitAfter);
            }

            return successfulPackages;
        }

        [LogAttribute]
        protected virtual int CountUserTokens(Package package) {
            if (Directory.Exists(package.ChildVhdDir) == false) {
                _logManager.WriteDebug("child vhd dir does not exist, so usage is 0");
                return 0;
            }

            return Directory.GetFiles(package.ChildVhdDir, "*.token").Length;
        }

        [LogAttribute]
        protected virtual void WriteUserToken(Package package) {
            if (File.Exists(package.UserTokenFile)) {
                File.Delete(package.UserTokenFile);
            }

            File.WriteAllText(package.UserTokenFile, "");
        }

        [LogAttribute]
        protected virtual void DeleteUserToken(Package package) {
            if (File.Exists(package.UserTokenFile) == false) {
                _logManager.WriteDebug("user token file does not exist, will not delete");
                return;
            }

            File.Delete(package.UserTokenFile);
        }

        [LogAttribute]
        protected virtual void LogonReport() {
            Func<List<Tuple<string, float>>, float> Range = data => {
                return (data.Select(x => x.Item2).DefaultIfEmpty(0).Max() -
                    data.Select(x => x.Item2).DefaultIfEmpty(0).Min()) / 1000f;
            };
            Func<float, float, float> Variance = (average, range) => {
                return (average / range) * 100;
            };
            Action<List<Tuple<string, float>>, string> SummaryReport = (data, name) => {
                var sum = SumSeconds(data);
                var average = AverageSeconds(data);
                var range = Range(data);
                var variance = Variance(average, range);

                _logManager.WriteDebug("   " + name + " :");
                _logManager.WriteDebug(string.Format("      sum      : {0:0.000}s", sum));
                _logManager.WriteDebug(string.Format("      average  : {0:0.000}s", average));
                _logManager.WriteDebug(string.Format("      range    : {0:0.000}s", range));
                _logManager.WriteDebug(string.Format("      variance : {0:0.000}%", variance));
            };
            Action<List<Tuple<string, float>>, string> RawReport = (data, name) => {
                _logManager.WriteDebug("   " + name + " :");
                foreach (var item in data) {
                    _logManager.WriteDebug(string.Format("      {0:0.000}s   {1} ", item.Item2 / 1000f, item.Item1));
                }
            };

            _logManager.WriteDebug("Summary:");
            SummaryReport(_createChildTimes, "create child");
            SummaryReport(_mountTimes, "mount       ");
            SummaryReport(_replayTimes, "replay      ");
            _logManager.WriteDebug("");
            _logManager.WriteDebug(string.Format("   logon dias time : {0:0.000}s", _logonDiasTime / 1000f));

            _logManager.WriteDebug("Raw:");
            RawReport(_createChildTimes, "create child");
            RawReport(_mountTimes, "mount       ");
            RawReport(_replayTimes, "replay      ");
        }

        [LogAttribute]
        protected virtual void LockPackage(Package package, Action action) {
            try {
                MutexUtil.MutexLock("Global\\flexappdia-" + package.ParentVhdFileNameMd5, 900000, _logManager, action);
            } catch (System.TimeoutException e) {
                _logManager.WriteError(e);
            }
        }

        [LogAttribute(Args = true)]
        protected virtual void HideAndSetDirectoryPermissions(string directory) {
            if (Directory.Exists(directory) == false) {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }


            var info = new DirectoryInfo(directory);
            if ((info.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) {
                _logManager.WriteDebug("hiding directory");
                info.Attributes |= FileAttributes.Hidden;
            }

            _logManager.WriteDebug("setting directory permissions");
            var sec = info.GetAccessControl();
            var sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            sec.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly,
                AccessControlType.Allow));
            info.SetAccessControl(sec);
        }

        [LogAttribute(Args = true)]
        protected virtual void TryDelete(string directory, bool throwError) {
            if (Directory.Exists(directory) == false) {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            Retry.Action(_logManager, 5, SleepBetweenTriesInMs, false, () => {
                if (Directory.Exists(directory)) {
                    Directory.Delete(directory, true);
                }
            });

            if (Directory.Exists(directory)) {
                _logManager.WriteWarning("unable to delete dir max tries exceeded");
                if (throwError) {
                    throw new Exception("unable to delete directory " + directory);
                }
            }
        }

        private void TryEat(Action action) {
            try {
                action();
            } catch {
                // eat exception because failure OK
            }
        }

        /// <summary>
        /// Runs the action and turns any exception into a warning with its type name and message,
        /// so a sequence of cleanup steps keeps going.
        /// </summary>
        private void TryWarn(Action action) {
            try {
                action();
            }
            catch (Exception e) {
                _logManager.WriteWarning(e.GetType().Name + " " + e.Message);
            }
        }

        /// <summary>
        /// Splits items into consecutive lists of at most size items by integer division of the
        /// index. For example, 7 items with size 3 give index groups 0,0,0,1,1,1,2, which makes
        /// lists of 3, 3 and 1. size must be positive; the callers pass only batch sizes above 0
        /// and bulk sizes above 1.
        /// </summary>
        private static List<List<T>> Batch<T>(IEnumerable<T> source, int size) {
            return source
                .Select((item, inx) => new { item, inx })
                .GroupBy(x => x.inx / size)
                .Select(g => g.Select(x => x.item).ToList())
                .ToList();
        }

        /// <summary>
        /// Below 0 the body runs sequentially in the calling thread; 0 runs everything through one
        /// Parallel.ForEach; above 0 runs batches one after another, each batch in parallel and
        /// each followed by the batch wait. Exceptions escaping a parallel body surface as an
        /// AggregateException once the loop ends.
        /// </summary>
        private void ForEach<TSource>(int batchsize, int batchwait, IEnumerable<TSource> source, Action<TSource> body) {
            if (batchsize < 0) {
                foreach (var item in source) {
                    body(item);
                }
                return;
            }

            if (batchsize == 0) {
                Parallel.ForEach(source, body);
                return;
            }

            foreach (var batch in Batch(source, batchsize)) {
                Parallel.ForEach(batch, body);
                if (batchwait > 0) {
                    Thread.Sleep(batchwait);
                }
            }
        }

        /// <summary>
        /// Parses "key=value;..." after lowercasing, recognising bulk, batchsize, batchwait and
        /// waitafter. Unknown keys are ignored, later duplicates overwrite earlier ones, and values
        /// that are missing or not integers stay at -9999. For example, "BatchSize=3;BatchWait=500"
        /// gives batchsize 3 and batchwait 500, with bulk and waitafter at -9999.
        /// </summary>
        private void TranslateTuning(string tuning, out int bulk, out int batchsize, out int batchwait, out int waitafter) {
            bulk = -9999;
            batchsize = -9999;
            batchwait = -9999;
            waitafter = -9999;
            try {
                if (string.IsNullOrEmpty(tuning)) {
                    return;
                }

                tuning = tuning.ToLowerInvariant();
                var settings = tuning.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (settings.Length == 0) {
                    return;
                }

                foreach (var setting in settings) {
                    if (setting.StartsWith("bulk=")) {
                        if (int.TryParse(setting.Replace("bulk=", ""), out var value)) {
                            bulk = value;
                        }
                    }
                    else if (setting.StartsWith("batchsize=")) {
                        if (int.TryParse(setting.Replace("batchsize=", ""), out var value)) {
                            batchsize = value;
                        }
                    }
                    else if (setting.StartsWith("batchwait=")) {
                        if (int.TryParse(setting.Replace("batchwait=", ""), out var value)) {
                            batchwait = value;
                        }
                    }
                    else if (setting.StartsWith("waitafter=")) {
                        if (int.TryParse(setting.Replace("waitafter=", ""), out var value)) {
                            waitafter = value;
                        }
                    }
                }
            } catch {
                // malformed tuning keeps the defaults
            }
        }

        /// <summary>
        /// DefaultIfEmpty makes an empty list report 0 seconds; the stored values are milliseconds.
        /// </summary>
        internal static float SumSeconds(List<Tuple<string, float>> data) {
            return data.Select(x => x.Item2).DefaultIfEmpty(0f).Sum() / 1000f;
        }

        /// <summary>
        /// Without DefaultIfEmpty an empty list would make Average throw; with it, the result is 0.
        /// For example, entries of 1500 and 2500 ms give 2.0 seconds.
        /// </summary>
        internal static float AverageSeconds(List<Tuple<string, float>> data) {
            return data.Select(x => x.Item2).DefaultIfEmpty(0f).Average() / 1000f;
        }

        private enum RecycleFlag {
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000001,
            SHERB_NOSOUND = 0x00000004
        }

        /// <summary>
        /// Per-VHD working record built by GatherPackages and updated in place by the later steps.
        /// The path properties start as remote or derived locations, and several are repointed at
        /// local copies for cloud and cache-mode packages.
        /// </summary>
        internal class Package {
            public bool UseCacheMode { get; set; }
            /// <summary>
            /// The configured primary path, captured before the secondary-path lookup and never
            /// rewritten afterwards.
            /// </summary>
            public string RemoteParentVhdFile { get; set; }

            /// <summary>
            /// Starts as the accessible remote or secondary path; for cloud and cache-mode
            /// packages, GetCloudPackages replaces it with the local path in ChildVhdDir.
            /// </summary>
            public string ParentVhdFile { get; set; }

            /// <summary>
            /// Hash of the resolved parent path; it names ChildVhdDir, ChildMountDir and the
            /// package mutex.
            /// </summary>
            public string ParentVhdFileNameMd5 { get; set; }

            public string PackageXmlFile { get; set; }

            public string PackageIcoFile { get; set; }

            public string ChildMountDir { get; set; }

            /// <summary>
            /// &lt;mount root&gt;\&lt;ini hash&gt;\&lt;dia index&gt;, shared by every package of
            /// the same dia.
            /// </summary>
            public string BulkMountDir { get; set; }

            /// <summary>
            /// &lt;ChildVhdDir&gt;\&lt;user SID&gt;.token, marking that this user holds the
            /// package.
            /// </summary>
            public string UserTokenFile { get; set; }

            public string LocalPackageIcoFile { get; set; }

            public string ChildVhdDir { get; set; }

            public string ChildVhdFile { get; set; }

            /// <summary>
            /// True when ChildMountDir or BulkMountDir existed when the record was built.
            /// </summary>
            public bool IsPackageAlreadyInstalled { get; set; }

            public bool UseJitRaw { get; set; }
            /// <summary>
            /// The configured JIT flag (raw) and the decision from CalcuatePackagesUseJit
            /// (calculated); ReplayPackage may clear the calculated flag when JIT playback fails.
            /// </summary>
            public bool UseJitCalcuated { get; set; }

            public string UseJitDebugMessage { get; set; }

            /// <summary>
            /// Null until GetCloudPackages or CalcuatePackagesUseJit deserializes the local XML;
            /// shadow creation and JIT playback require it.
            /// </summary>
            public PackageXml PackageXml { get; set; }
            public PackageType PackageType { get; set; }
        }

        [LogAttribute(Args = true)]
        protected virtual void SetJitCutConfig(string file, bool validate) {
            if (File.Exists(file) == false)
            {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            try {
                var doc = XDocument.Load(file);
                var value = doc
                    .Descendants("configuration")
                    .First()
                    .Descendants("applicationSettings")
                    .First()
                    .Descendants("JitCut.Properties.Settings")
                    .First()
                    .Descendants("setting")
                    .First(x => {
                        var attribute = x.Attribute("name");
                        return attribute != null && attribute.Value == "Validate"; })
                    .Descendants("value")
                    .First();
                if (value != null)
                {
                    // bool.ToString writes "True" or "False".
                    value.Value = validate.ToString();
                }
                doc.Save(file);
            } catch (Exception e) {
                _logManager.WriteWarning("a problem occured setting the jitcutconfig file=" + file);
                _logManager.WriteWarning(e);
            }
        }
    }
}
