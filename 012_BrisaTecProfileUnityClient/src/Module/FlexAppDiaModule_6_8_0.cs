/*
 * Mounts and plays back virtual-disk application packages at logon, and reverses and removes them
 * at logoff. Both entry points first check filters and then load per-machine state into fields
 * that later steps read: the multi-user role, service status, session id and tuning. Each
 * configured package becomes a Package record holding its parent, child and mount paths. Cloud and
 * cache-mode packages are then copied locally and shadowed through the container service, and each
 * package is marked for just-in-time playback or for traditional mount-and-replay. On multi-user
 * hosts, a global mutex per package and per-user token files reference-count shared child disks,
 * so only the last user tears them down.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common;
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
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using Newtonsoft.Json;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks;
using File = System.IO.File;
using IAppPaths = BrisaTec.ProfileUnity.Client.Framework.Common.IAppPaths;
using IComputerInfo = BrisaTec.ProfileUnity.Client.Framework.Sys.Info.IComputerInfo;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Azure;
using System.Text;
using System.Security.Claims;
using BrisaTec.ProfileUnity.Client.Common.Credential.LwCloud;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class FlexAppDiaModule_6_8_0 : IFlexAppDiaModule_6_8_0
    {
        /// <summary>
        /// Per-package working state. GatherPackages builds it and later steps rewrite it in place:
        /// GetCloudPackages swaps remote paths for local ones and fills PackageXml, and
        /// CalcuatePackagesUseJit sets UseJitCalcuated. That flag then picks the jit path or the
        /// mount path for mount, replay and reverse.
        /// </summary>
        internal class Package
        {
            /// <summary>
            /// Copied from the package definition. When the parent path is not a cloud path, it
            /// routes GetCloudPackages into its cache branch, and it makes CleanupShadowedVhd
            /// delete the shadow at logoff.
            /// </summary>
            public Boolean UseCacheMode { get; set; }
            /// <summary>
            /// Starts as the remote VhdPath joined with VhdName. For cloud and cache-mode packages,
            /// GetCloudPackages replaces it with a file of the same name inside ChildVhdDir.
            /// </summary>
            public String ParentVhdFile { get; set; }
            /// <summary>
            /// Hash of the original ParentVhdFile, computed before any rewrite. It names the child
            /// vhd folder, the child mount folder and the cross-session mutex, so every user and
            /// session derives the same names for the same package.
            /// </summary>
            public String ParentVhdFileNameMd5 { get; set; }
            /// <summary>
            /// Remote sidecar path at first; the cloud steps point it at the local copy in
            /// ChildVhdDir.
            /// </summary>
            public String PackageXmlFile { get; set; }
            public String PackageIcoFile { get; set; }
            /// <summary>
            /// Per-package mount point under FlexAppDiaTempVhdMount. It is used for single mounts
            /// and for jit playback, and MountChildVhd treats its existence as already mounted.
            /// </summary>
            public String ChildMountDir { get; set; }
            /// <summary>
            /// Shared by every package from the same FlexAppDia: FlexAppDiaTempVhdMount, then the
            /// ini hash, then the FlexAppDia's position. This lets bulk mounting stack several
            /// children under one folder.
            /// </summary>
            public String BulkMountDir { get; set; }
            /// <summary>
            /// One empty file per user SID inside ChildVhdDir. The number of such files is the
            /// package's usage count on multi-user hosts.
            /// </summary>
            public String UserTokenFile { get; set; }
            /// <summary>
            /// Where ReplayPackage copies the icon when _isPhotonAgentServiceInstalled is set.
            /// </summary>
            public String LocalPackageIcoFile { get; set; }
            public String ChildVhdDir { get; set; }
            public String ChildVhdFile { get; set; }
            public Boolean IsPackageAlreadyInstalled { get; set; }
            /// <summary>
            /// The configured request for jit. UseJitCalcuated is the decision made after
            /// CalcuatePackagesUseJit checks whether the package can support it.
            /// </summary>
            public Boolean UseJitRaw { get; set; }
            public Boolean UseJitCalcuated { get; set; }
            /// <summary>
            /// Reason recorded when CalcuatePackagesUseJit rejects jit or hits an error for this
            /// package.
            /// </summary>
            public String UseJitDebugMessage { get; set; }
            public PackageXml PackageXml { get; set; }
            public PackageType PackageType { get; set; }
        }

        /// <summary>
        /// Attempt count and pause passed to Retry.Action for child creation, single and bulk
        /// mounting, and directory deletion.
        /// </summary>
        private const int MaxTries = 5;
        private const int SleepBetweenTriesInMs = 5000;

        /// <summary>
        /// Tuning values filled by LoadPerformanceTuning. A batch size of -1 runs sequentially, 0
        /// runs fully parallel and a positive value runs parallel batches (see ForEach). Waits are
        /// handed to Thread.Sleep, so they are milliseconds.
        /// </summary>
        private Int32 _diaCreateChildBatchSize;
        private Int32 _diaCreateChildBatchWait;
        private Int32 _diaCreateChildWaitAfter;
        private Int32 _diaLogoffBatchSize;
        private Int32 _diaLogoffBatchWait;
        private Int32 _diaLogonBatchSize;
        private Int32 _diaLogonBatchWait;
        private Int32 _diaMountBatchSize;
        private Int32 _diaMountBatchWait;
        /// <summary>
        /// Number of child vhds mounted together into one bulk folder. A value above 1 switches
        /// LogonPackagesInBulk to MountChildVhdsInBulk.
        /// </summary>
        private Int32 _diaMountInBulk;
        private Int32 _diaMountWaitAfter;
        private Int32 _diaReplayBatchSize;
        private Int32 _diaReplayBatchWait;
        /// <summary>
        /// Only consulted when mounting in bulk: 1 replays each bulk root folder once, and any
        /// other value replays each visible subfolder.
        /// </summary>
        private Int32 _diaReplayInBulk;
        private Int32 _diaReplayWaitAfter;
        private Int32 _diaReverseBatchSize;
        private Int32 _diaReverseBatchWait;
        private Int32 _diaReverseWaitAfter;
        /// <summary>
        /// Machine and session facts cached by LoadMachineData. They must be loaded before
        /// LogonDias or LogoffDias run, because GetSessionLock, HardReverse and every multi-user
        /// branch read them.
        /// </summary>
        private Boolean _isClientServiceInstalled;
        private Boolean _isContainerServiceRunning;
        private Boolean _isMultiUserEnv;
        private Boolean _isPhotonAgentServiceInstalled;
        private Boolean _isUserSameAsClientService;
        /// <summary>
        /// Stays -1 until LoadSessionId runs. -1 is also what ReplayPackage passes to jit playback
        /// when no session lock is wanted.
        /// </summary>
        private Int32 _sessionId = -1;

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
        private readonly BrisaTec.Sys.Io.Cloud.AmazonS3.S3Credential _s3Credential;
        private readonly BrisaTec.Sys.Io.Cloud.AmazonS3.S3Configuration _s3Configuration;
        private readonly ISettingsManager _settingsManager;
        private readonly IShortcutCleanupExe _shortcutCleanupExe;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly ISecondaryPath _secondaryPath;

        /// <summary>
        /// Only stores the injected services. No I/O and no machine-state loading happen until
        /// Logon or Logoff is called.
        /// </summary>
        public FlexAppDiaModule_6_8_0(
            ILogManager logManager,
            ICloudFileSystemReadOnly fileSystem,
            IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand,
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
            ISecondaryPath secondaryPath)
        {
            _logManager = logManager;
            _fileSystem = fileSystem;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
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
        }

        /// <summary>
        /// Entry point at logon. When AsyncModule is off, the work is not done here; a relaunched
        /// copy of the client is started with AsyncModule True, so only that second process reaches
        /// the mounting code. The shortcut cleanup at the end runs on every call, even when the
        /// filters exclude everything.
        /// </summary>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, String iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                if (_settingsManager.AsyncModule)
                {
                    // Immediately delete the ini file as we have already loaded it to memory.
                    // If we wait until the end of the process, the main exe process may still own it and prevent us from deleting it here.
                    if (_settingsManager.AsyncModule && File.Exists(_settingsManager.Ini))
                    {
                        // A failure to delete propagates out of Logon before any package work
                        // starts.
                        File.Delete(_settingsManager.Ini);
                    }

                    // Must run before LogoffDias and LogonDias, which read the multi-user flag,
                    // session id and tuning fields set here.
                    LoadMachineData();

                    if (!_isMultiUserEnv)
                    {
                        // On a single-user machine, leftovers from an earlier session are reversed
                        // first. Passing false skips HardReverse and keeps the shortcut targets,
                        // because this is not a real logoff.
                        LogoffDias(flexAppDias, iniFileNameAndPathHash, false);
                    }
                    else
                    {
                        _logManager.WriteDebug("_isMultiUserEnv==true, skipping prelogon logoff");
                    }

                    LogonDias(flexAppDias, iniFileNameAndPathHash);
                    // Runs after playback and builds its own package.xml list, so it does not
                    // depend on the Package objects used above.
                    ManageShortcuts(flexAppDias, iniFileNameAndPathHash);
                }
                else
                {
                    // The relaunched process reads a private copy of the ini and deletes it at
                    // startup through the branch above.
                    LaunchModuleInSeparateAsyncProcess();
                }
            }

            _shortcutCleanupExe.RunAsync(true);
        }

        /// <summary>
        /// Entry point at logoff. Unlike Logon, it always works in-process and passes true, so
        /// HardReverse and shortcut-target removal take place.
        /// </summary>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, String iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                LoadMachineData();
                LogoffDias(flexAppDias, iniFileNameAndPathHash, true);
            }
        }

        /// <summary>
        /// Cheap precheck. An empty list gives false; otherwise it returns true as soon as one
        /// FlexAppDia's filter passes. ProcessFilters repeats the filtering later and drops the
        /// rest.
        /// </summary>
        private Boolean ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
        {
            if (!flexAppDias.Any())
            {
                return false;
            }

            var p =  flexAppDias.Any(x => _filterModule.Process(x.Filter));
            return p;
        }

        /// <summary>
        /// Logon pipeline; the order matters. Mount roots are prepared before paths are built.
        /// Cloud files are fetched and shadowed before jit is decided, because jit needs the local
        /// package.xml. Sorting then places jit packages first.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void LogonDias(IList<FlexAppDia> flexAppDias, String iniFileNameAndPathHash)
        {
            flexAppDias = ProcessFilters(flexAppDias);

            // This can be empty even though ShouldProcessingBePerformed passed, since a FlexAppDia
            // whose filter passes may list no packages.
            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            // The container service is needed for shadow creation and jit playback below, so it is
            // started if LoadIsContainerServiceRunning found it stopped.
            if (!_isContainerServiceRunning)
            {
                _brisatecContainerService.Start();
            }

            HideOldRootMountDirs();
            CreateAndHideRootMountDir();

            var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            // Passing true creates shadows for cloud and cache-mode packages. Their children are
            // later created from the localized ParentVhdFile.
            GetCloudPackages(packages, true);
            CalcuatePackagesUseJit(packages, true);
            packages = SortPackages(packages);
            LogPackages(packages);

            if (_isMultiUserEnv)
            {
                // On multi-user hosts every package goes through LogonPackage, so each one is
                // locked and gets a user token; bulk mounting is not used.
                LogonPackages(packages);
            }
            else
            {
                // lets bulk only packages that have better performance with traditional,
                // and the rest only get packages that have better performance with jit
                var jitPackages = packages.Where(x => x.UseJitCalcuated).ToList();
                var bulkPackages = packages.Where(x => !x.UseJitCalcuated).ToList();
                LogonPackages(jitPackages);
                // A single traditional package takes the per-package path. An empty list still
                // reaches LogonPackagesInBulk, which returns at once.
                if (bulkPackages.Count == 1)
                {
                    LogonPackages(bulkPackages);
                }
                else
                {
                    LogonPackagesInBulk(bulkPackages);
                }
            }

            // Written after playback with validate true. A missing config file is skipped.
            SetJitCutConfig(_appPaths.JitCutExeConfig, true);
        }

        /// <summary>
        /// Runs LogonPackage for each package using the logon batch size and wait. Errors are
        /// caught per package, so one failure does not stop the others.
        /// </summary>
        [Log]
        protected virtual void LogonPackages(List<Package> packages)
        {
            ForEach(_diaLogonBatchSize, _diaLogonBatchWait, packages, LogonPackage);
        }

        /// <summary>
        /// Creates the child, mounts it unless the package is jit, and replays it. On multi-user
        /// hosts these steps run under the package's global mutex and end by writing the user's
        /// token, so LogoffPackage in another session sees the package as in use. Any exception is
        /// logged and swallowed.
        /// </summary>
        [Log]
        protected virtual void LogonPackage(Package package)
        {
            try
            {
                if (_isMultiUserEnv)
                {
                    LockPackage(package, () =>
                    {
                        CreateChildVhd(package);
                        MountChildVhd(package);
                        ReplayPackage(package);
                        WriteUserToken(package);
                    });
                }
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

        /// <summary>
        /// Traditional logon for several packages, run phase by phase instead of package by
        /// package: create all children, mount them, then replay. Packages that fail creation or
        /// mounting are torn down and retried one at a time through LogonPackage.
        /// </summary>
        [Log]
        protected virtual void LogonPackagesInBulk(List<Package> packages)
        {
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            var successfulChildVhds = CreateChildVhds(packages);

            // Example: with no DiaMountTuning, LoadPerformanceTuning sets bulk to 10, so this
            // branch mounts up to 10 children into each bulk folder.
            if (_diaMountInBulk > 1)
            {
                successfulChildVhds = MountChildVhdsInBulk(successfulChildVhds);
            }
            else
            {
                successfulChildVhds = MountChildVhds(successfulChildVhds);
            }

            // Without bulk mounting, each child sits in its own ChildMountDir, so those folders
            // are replayed. With bulk mounting, replay works on the bulk folders, either as a
            // whole or per subfolder.
            if (_diaMountInBulk <= 1)
            {
                ForEach(_diaReplayBatchSize, _diaReplayBatchWait, successfulChildVhds.Select(x => x.ChildMountDir).ToList(), ReplayDirectory);
            }
            else if (_diaReplayInBulk == 1)
            {
                ReplayPackagesInBulkFromRoot(successfulChildVhds);
            }
            else
            {
                ReplayPackagesInBulkFromSubDir(successfulChildVhds);
            }

            // Package does not override equality, so Except compares references. This matches
            // because the success lists hold the same Package objects that came in.
            var unsuccessfulPackages = packages.Except(successfulChildVhds).ToList();

            if (unsuccessfulPackages.Count > 0)
            {
                _logManager.WriteWarning("some packages failed to playback, attempting to clean up...");

                // Cleanup follows the logoff order: reverse what was replayed in the bulk folders,
                // undo each package, then remove the bulk folders so the single retry can mount
                // into ChildMountDir.
                ReversePackagesInBulk(unsuccessfulPackages);
                unsuccessfulPackages.ForEach(LogoffPackage);
                DeleteBulkMountDirs(unsuccessfulPackages);

                _logManager.WriteWarning("attempting one more time to playback failed packages...");
                unsuccessfulPackages.ForEach(LogonPackage);
            }
        }

        /// <summary>
        /// Logoff pipeline, also run before logon on single-user hosts. Passing false to
        /// GetCloudPackages and CalcuatePackagesUseJit means cloud files are localized without new
        /// shadows, and the jit decision ignores the mount folder.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void LogoffDias(IList<FlexAppDia> flexAppDias, String iniFileNameAndPathHash, Boolean realLogoff)
        {
            flexAppDias = ProcessFilters(flexAppDias);

            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            if (!_isContainerServiceRunning)
            {
                _brisatecContainerService.Start();
            }

            var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            GetCloudPackages(packages, false);
            CalcuatePackagesUseJit(packages, false);
            LogPackages(packages);
            // Bulk folders are reversed first. Per-package logoff then unmounts the children
            // mounted inside them, and the folders themselves are deleted afterwards.
            ReversePackagesInBulk(packages);
            LogoffPackages(packages);
            DeleteBulkMountDirs(packages);
            // May restart services depending on the flags loaded by LoadMachineData; see
            // HardReverse.
            HardReverse(realLogoff);

            if (realLogoff)
            {
                _flexAppDiaShortcutManager.RemoveValidTargets();
            }
        }

        /// <summary>
        /// Per-package teardown under the logoff batch size and wait.
        /// </summary>
        [Log]
        protected virtual void LogoffPackages(List<Package> packages)
        {
            ForEach(_diaLogoffBatchSize, _diaLogoffBatchWait, packages, LogoffPackage);
        }

        /// <summary>
        /// Only Cloud, LwCloud and cache-mode packages ask the container service to delete a
        /// shadow. The shadow is keyed by ParentVhdFile as rewritten by GetCloudPackages.
        /// </summary>
        [Log]
        protected virtual void CleanupShadowedVhd(Package package)
        {
            if (package.PackageType == PackageType.Cloud ||
                package.PackageType == PackageType.LwCloud ||
                package.UseCacheMode)
            {
                _brisatecContainerService.DeleteShadowVhd(package.ParentVhdFile);
            }
        }

        /// <summary>
        /// Each teardown step is wrapped in TryWarn, so a failing reverse still lets unmount,
        /// delete and shadow cleanup run. On multi-user hosts the user's token is removed first,
        /// and teardown happens only if no other token remains.
        /// </summary>
        [Log]
        protected virtual void LogoffPackage(Package package)
        {
            if (_isMultiUserEnv)
            {
                LockPackage(package, () =>
                {
                    DeleteUserToken(package);

                    var usage = CountUserTokens(package);
                    if (usage > 0)
                    {
                        _logManager.WriteDebug($"package usage is {usage}, dont need to uninstall");
                        // This return leaves only the locked lambda; the mutex is then released by
                        // LockPackage.
                        return;
                    }

                    TryWarn(() => ReversePackage(package));
                    TryWarn(() => UnmountChildVhd(package));
                    TryWarn(() => DeleteChildVhd(package));
                    TryWarn(() => CleanupShadowedVhd(package));
                });
            }
            else
            {
                TryWarn(() => ReversePackage(package));
                TryWarn(() => UnmountChildVhd(package));
                TryWarn(() => DeleteChildVhd(package));
                TryWarn(() => CleanupShadowedVhd(package));
            }
        }

        /// <summary>
        /// Hands the shortcut manager the package.xml data of every filtered-in package as valid
        /// targets. The debug output lists each display name with its link locations.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ManageShortcuts(IList<FlexAppDia> flexAppDias, String iniFileNameAndPathHash)
        {
            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            var packageXmls = GatherPackageXmls(flexAppDias, iniFileNameAndPathHash);

            if (packageXmls == null || packageXmls.Count == 0)
            {
                _logManager.WriteDebug("no package xmls, will not process");
                return;
            }

            _logManager.WriteDebug($"package xmls:");

            packageXmls.ForEach(x =>
            {
                _logManager.WriteDebug($"   {x.DisplayName}");

                // Links may be null; such packages only log their display name.
                x.Links?.ForEach(y =>
                {
                    _logManager.WriteDebug($"      {y.Location}");
                });
            });

            _flexAppDiaShortcutManager.AddToValidTargets(packageXmls);
        }

        /// <summary>
        /// Keeps a FlexAppDia only if its filter passes and it has at least one package, preserving
        /// input order.
        /// </summary>
        [Log]
        protected virtual IList<FlexAppDia> ProcessFilters(IList<FlexAppDia> flexAppDias)
        {
            var resultFlexAppDias = new List<FlexAppDia>();
            var index = 0;

            foreach (var flexAppDia in flexAppDias)
            {
                if (!_filterModule.Process(flexAppDia.Filter))
                {
                    _logManager.WriteDebug($"Filter == false, will not process flexappdia {index}");
                    continue;
                }

                if (flexAppDia.FlexAppPackages == null || flexAppDia.FlexAppPackages.Count == 0)
                {
                    _logManager.WriteDebug($"no packages, will not process flexappdia {index}");
                    continue;
                }

                resultFlexAppDias.Add(flexAppDia);

                index++;
            }

            return resultFlexAppDias;
        }

        /// <summary>
        /// Writes each Package object to the debug log through WriteDebug.
        /// </summary>
        [Log]
        protected virtual void LogPackages(List<Package> packages)
        {
            packages.ForEach(_logManager.WriteDebug);
        }

        /// <summary>
        /// OrderByDescending on a Boolean puts true before false, so jit packages come first. LINQ
        /// ordering is stable, so each group keeps its gathered order.
        /// </summary>
        [Log]
        protected virtual List<Package> SortPackages(List<Package> packages)
        {
            return packages.OrderByDescending(x => x.UseJitCalcuated).ToList();
        }

        /// <summary>
        /// Reapplies the hidden attribute and permissions to every listed older mount root that
        /// still exists. The work runs inside _moduleErrorHandler.Handle for the FlexAppDIA module.
        /// </summary>
        [Log]
        protected virtual void HideOldRootMountDirs()
        {
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA,() =>
            {
                foreach (var savedMountRootDirectory in _appPaths.FlexAppDiaTempOld)
                {
                    if (Directory.Exists(savedMountRootDirectory))
                    {
                        HideAndSetDirectoryPermissions(savedMountRootDirectory);
                    }
                }
            });
        }

        /// <summary>
        /// Hiding and permissions are applied only when the root is first created; an existing root
        /// is left unchanged.
        /// </summary>
        [Log]
        protected virtual void CreateAndHideRootMountDir()
        {
            var mountRootDirectory = _appPaths.FlexAppDiaTemp;

            if (!Directory.Exists(mountRootDirectory))
            {
                _logManager.WriteDebug($"creating mountRootDirectory={mountRootDirectory}");
                Directory.CreateDirectory(mountRootDirectory);
                HideAndSetDirectoryPermissions(mountRootDirectory);
            }
        }

        /// <summary>
        /// Refreshes every cached machine flag and tuning value. Both Logon and Logoff call it
        /// first, so each run sees current settings.
        /// </summary>
        [Log]
        protected virtual void LoadMachineData()
        {
            LoadIsMultiUserEnv();
            LoadClientServiceData();
            LoadSessionId();
            LoadPerformanceTuning();
            LoadIsContainerServiceRunning();
            LoadIsPhotonAgentServiceInstalled();
        }

        /// <summary>
        /// An installed Remote Desktop Services role is what counts as a multi-user environment
        /// here.
        /// </summary>
        [Log]
        protected virtual void LoadIsMultiUserEnv()
        {
            _isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug($"_isMultiUserEnv={_isMultiUserEnv}");
        }

        /// <summary>
        /// Both flags feed GetSessionLock and HardReverse.
        /// </summary>
        [Log]
        protected virtual void LoadClientServiceData()
        {
            _isClientServiceInstalled = _prouNetClientService.IsInstalled();
            _isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug($"_isClientServiceInstalled={_isClientServiceInstalled}");
            _logManager.WriteDebug($"_isUserSameAsClientService={_isUserSameAsClientService}");
        }

        /// <summary>
        /// Session of the running process, later passed to jit playback and to shadow creation.
        /// </summary>
        [Log]
        protected virtual void LoadSessionId()
        {
            _sessionId = Process.GetCurrentProcess().SessionId;
            _logManager.WriteDebug($"_sessionId={_sessionId}");
        }

        /// <summary>
        /// Checked once per run. LogonDias and LogoffDias start the service when this was false.
        /// </summary>
        [Log]
        protected virtual void LoadIsContainerServiceRunning()
        {
            _isContainerServiceRunning = _brisatecContainerService.IsRunning();
            _logManager.WriteDebug($"_isContainerServiceRunning={_isContainerServiceRunning}");
        }

        /// <summary>
        /// Decides whether ReplayPackage copies the package icon locally before jit playback.
        /// </summary>
        [Log]
        protected virtual void LoadIsPhotonAgentServiceInstalled()
        {
            _isPhotonAgentServiceInstalled = _photonAgentService.IsInstalled();
            _logManager.WriteDebug($"_isPhotonAgentServiceInstalled={_isPhotonAgentServiceInstalled}");
        }

        /// <summary>
        /// Parses the six tuning strings and replaces any value below -1 with a default. This
        /// includes the -9999 that TranslateTuning leaves for missing or unparsable keys. The
        /// defaults are batch size -1 (sequential), waits 0, mount bulk 10 and replay bulk 0.
        /// Example: DiaMountTuning "bulk=4;batchwait=200" gives bulk 4, batch size -1, batch wait
        /// 200 and wait-after 0. An explicit -1 is kept; for waits it acts like 0, since only
        /// positive waits sleep.
        /// </summary>
        [Log]
        protected virtual void LoadPerformanceTuning()
        {
            var diaCreateChildTuning = _flexAppDiaSettings.DiaCreateChildTuning;
            TranslateTuning(diaCreateChildTuning, out _, out _diaCreateChildBatchSize, out _diaCreateChildBatchWait, out _diaCreateChildWaitAfter);
            if (_diaCreateChildBatchSize < -1) _diaCreateChildBatchSize = -1;
            if (_diaCreateChildBatchWait < -1) _diaCreateChildBatchWait = 0;
            if (_diaCreateChildWaitAfter < -1) _diaCreateChildWaitAfter = 0;
            _logManager.WriteDebug($"DiaCreateChildTuning={diaCreateChildTuning}");
            _logManager.WriteDebug($"batchsize={_diaCreateChildBatchSize}, batchwait={_diaCreateChildBatchWait}, waitafter={_diaCreateChildWaitAfter}");

            var diaMountBatchTuning = _flexAppDiaSettings.DiaMountTuning;
            TranslateTuning(diaMountBatchTuning, out _diaMountInBulk, out _diaMountBatchSize, out _diaMountBatchWait, out _diaMountWaitAfter);
            // Mount bulk defaults to 10, so bulk mounting stays on unless the tuning sets bulk to
            // -1, 0 or 1.
            if (_diaMountInBulk < -1) _diaMountInBulk = 10;
            if (_diaMountBatchSize < -1) _diaMountBatchSize = -1;
            if (_diaMountBatchWait < -1) _diaMountBatchWait = 0;
            if (_diaMountWaitAfter < -1) _diaMountWaitAfter = 0;
            _logManager.WriteDebug($"DiaMountTuning={diaMountBatchTuning}");
            _logManager.WriteDebug($"bulk={_diaMountInBulk}, batchsize={_diaMountBatchSize}, batchwait={_diaMountBatchWait}, waitafter={_diaMountWaitAfter}");

            var diaReplayTuning = _flexAppDiaSettings.DiaReplayTuning;
            TranslateTuning(diaReplayTuning, out _diaReplayInBulk, out _diaReplayBatchSize, out _diaReplayBatchWait, out _diaReplayWaitAfter);
            // Replay bulk defaults to 0, which with bulk mounting means replaying per subfolder.
            if (_diaReplayInBulk < -1) _diaReplayInBulk = 0;
            if (_diaReplayBatchSize < -1) _diaReplayBatchSize = -1;
            if (_diaReplayBatchWait < -1) _diaReplayBatchWait = 0;
            if (_diaReplayWaitAfter < -1) _diaReplayWaitAfter = 0;
            _logManager.WriteDebug($"DiaReplayTuning={diaReplayTuning}");
            _logManager.WriteDebug($"bulk={_diaReplayInBulk}, batchsize={_diaReplayBatchSize}, batchwait={_diaReplayBatchWait}, waitafter={_diaReplayWaitAfter}");

            var diaReverseTuning = _flexAppDiaSettings.DiaReverseTuning;
            // Create-child and reverse tuning ignore any bulk key; the logon and logoff tuning
            // below also ignore waitafter.
            TranslateTuning(diaReverseTuning, out _, out _diaReverseBatchSize, out _diaReverseBatchWait, out _diaReverseWaitAfter);
            if (_diaReverseBatchSize < -1) _diaReverseBatchSize = -1;
            if (_diaReverseBatchWait < -1) _diaReverseBatchWait = 0;
            if (_diaReverseWaitAfter < -1) _diaReverseWaitAfter = 0;
            _logManager.WriteDebug($"DiaReverseTuning={diaReverseTuning}");
            _logManager.WriteDebug($"batchsize={_diaReverseBatchSize}, batchwait={_diaReverseBatchWait}, waitafter={_diaReverseWaitAfter}");

            var diaLogonTuning = _flexAppDiaSettings.DiaLogonTuning;
            TranslateTuning(diaLogonTuning, out _, out _diaLogonBatchSize, out _diaLogonBatchWait, out _);
            if (_diaLogonBatchSize < -1) _diaLogonBatchSize = -1;
            if (_diaLogonBatchWait < -1) _diaLogonBatchWait = 0;
            _logManager.WriteDebug($"DiaLogonTuning={diaLogonTuning}");
            _logManager.WriteDebug($"batchsize={_diaLogonBatchSize}, batchwait={_diaLogonBatchWait}");

            var diaLogoffTuning = _flexAppDiaSettings.DiaLogoffTuning;
            TranslateTuning(diaLogoffTuning, out _, out _diaLogoffBatchSize, out _diaLogoffBatchWait, out _);
            if (_diaLogoffBatchSize < -1) _diaLogoffBatchSize = -1;
            if (_diaLogoffBatchWait < -1) _diaLogoffBatchWait = 0;
            _logManager.WriteDebug($"DiaLogoffTuning={diaLogoffTuning}");
            _logManager.WriteDebug($"batchsize={_diaLogoffBatchSize}, batchwait={_diaLogoffBatchWait}");
        }

        /// <summary>
        /// Expands every FlexAppDia into one Package per configured package. All paths derive from
        /// the parent vhd location, the parent path hash and the current user's SID.
        /// flexAppDiaCounter counts FlexAppDias, not packages, so all packages of one FlexAppDia
        /// share a BulkMountDir. No files are touched here.
        /// </summary>
        [Log]
        protected virtual List<Package> GatherPackages(IList<FlexAppDia> flexAppDias, String iniFileNameAndPathHash)
        {
            var packages = new List<Package>();
            var flexAppDiaCounter = 0;
            // SID string of the running Windows identity, used to name this user's token file.
            var userSid = ((NTAccount)new NTAccount(((ClaimsIdentity)WindowsIdentity.GetCurrent()).Name)).Translate(typeof(SecurityIdentifier)).ToString();

            foreach (var flexAppDia in flexAppDias)
            {
                foreach (var flexAppPackage in flexAppDia.FlexAppPackages)
                {
                    var package = new Package();
                    // Example: VhdName "App.vhdx" gives the base "App". The sidecars are then
                    // App.package.xml and App.package.ico beside the parent, and the child is
                    // child-App.vhd inside ChildVhdDir.
                    var vhdNameWithoutVhdExtension = Path.GetFileNameWithoutExtension(flexAppPackage.FlexAppPackage.VhdName);
                    package.ParentVhdFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, flexAppPackage.FlexAppPackage.VhdName);
                    package.ParentVhdFileNameMd5 = _hashManager.HashString(package.ParentVhdFile);
                    package.PackageXmlFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, vhdNameWithoutVhdExtension + ".package.xml");
                    package.PackageIcoFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, vhdNameWithoutVhdExtension + ".package.ico");
                    package.ChildVhdDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder, package.ParentVhdFileNameMd5);
                    package.ChildVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, "child-" + vhdNameWithoutVhdExtension + ".vhd");
                    package.UserTokenFile = _fileSystem.Path.Combine(package.ChildVhdDir, userSid + ".token");
                    package.LocalPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir, vhdNameWithoutVhdExtension + ".package.ico");
                    package.UseJitRaw = flexAppPackage.UseJit;
                    package.UseJitCalcuated = false;
                    package.PackageXml = null;
                    package.UseCacheMode = flexAppPackage.FlexAppPackage.UseCacheMode;
                    package.ChildMountDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, package.ParentVhdFileNameMd5);
                    package.BulkMountDir = _fileSystem.Path.Combine(_fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, iniFileNameAndPathHash), flexAppDiaCounter.ToString());
                    package.PackageType = (PackageType)flexAppPackage.FlexAppPackage.PackageType;
                    packages.Add(package);
                }

                flexAppDiaCounter++;
            }

            return packages;
        }

        /// <summary>
        /// Used only for shortcut management. For cloud parents it points PackageXmlFile at a copy
        /// in ChildVhdDir, downloading it only when no local copy exists. It does not touch the
        /// icon, the parent path or shadows. An error for one package is logged and the loop moves
        /// on.
        /// </summary>
        [Log]
        protected virtual void GetCloudPackageXmls(List<Package> packages)
        {
            foreach (var package in packages)
            {
                try
                {
                    if (_fileSystem.Path.IsCloud(package.ParentVhdFile))
                    {
                        _logManager.WriteDebug("GetCloudPackageXmlsL: Cloud package type detected; vhd path : " + package.ParentVhdFile);

                        // Backslashes and forward slashes both count as separators. The
                        // one-for-one replacement keeps indexes valid in the original string, and
                        // with no separator LastIndexOf gives -1, so the whole string is used.
                        string fileName = package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1);
                        var packageXmlFilePathLocal = _fileSystem.Path.Combine(package.ChildVhdDir, fileName);

                        // If the file already exists, bypass downloading it again.
                        // This might be useful for some environments where multiple machines have the same package.xml file
                        if (File.Exists(packageXmlFilePathLocal))
                        {
                            _logManager.WriteDebug($"GetCloudPackageXmls: file already exists locally; nothing to download from the cloud.");
                            package.PackageXmlFile = packageXmlFilePathLocal;
                            continue;
                        }

                        package.PackageXmlFile = PathUtil.FixCloudPathIdentifier(package.PackageXmlFile);

                        // DownloadRemoteFile also tries secondary paths and does not report when
                        // no location has the file.
                        DownloadRemoteFile(packageXmlFilePathLocal, package.PackageXmlFile);

                        package.PackageXmlFile = packageXmlFilePathLocal;
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"GetCloudPackageXmls: Error with {package.ParentVhdFile}: {ex.GetType().Name} {ex.Message}, will not gather cloud xml");
                }
            }
        }

        /// <summary>
        /// Localizes two kinds of package: cloud ones, detected by path, and cache-mode ones. For
        /// each, package.xml and the icon are downloaded into ChildVhdDir unless already there.
        /// ParentVhdFile is then rewritten to a file of the same name in that folder and the xml is
        /// deserialized. When createShadow is true, the container service is asked to shadow that
        /// local path with the remote parent behind it. Other packages are left unchanged.
        /// </summary>
        [Log]
        protected virtual void GetCloudPackages(List<Package> packages, Boolean createShadow = true)
        {
            foreach (var package in packages)
            {
                if (_fileSystem.Path.IsCloud(package.ParentVhdFile))
                {
                    _logManager.WriteDebug($"Cloud package type ({package.PackageType}) detected; vhd path : {package.ParentVhdFile}");

                    string packageXmlFileName = package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1);
                    var packageXmlFilePathLocal = _fileSystem.Path.Combine(package.ChildVhdDir, packageXmlFileName);

                    // Existing local copies are reused without checking whether the remote file
                    // changed.
                    if (!File.Exists(packageXmlFilePathLocal))
                    {
                        DownloadRemoteFile(packageXmlFilePathLocal, package.PackageXmlFile);
                    }

                    string packageIcoFileName = package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1);
                    var packageIcoFilePathLocal = _fileSystem.Path.Combine(package.ChildVhdDir, packageIcoFileName);

                    if (!File.Exists(packageIcoFilePathLocal))
                    {
                        DownloadRemoteFile(packageIcoFilePathLocal, package.PackageIcoFile);
                    }

                    // Remote path captured with forward slashes before ParentVhdFile is rewritten;
                    // it is the backing location for the shadow.
                    string chainKey = package.ParentVhdFile.Replace("\\", "/");

                    // Reassign the local vhd path.  The local vhd path needs to be <full-path-to-vhds-folder>\<package-folder>\<vhdname>
                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = packageXmlFilePathLocal;
                    package.PackageIcoFile = packageIcoFilePathLocal;

                    // If the xml could not be obtained, the package keeps its local ParentVhdFile
                    // but gets no PackageXml and no shadow. CalcuatePackagesUseJit will then
                    // refuse jit for it.
                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning($"Could not locate a valid local PackageXml file ({package.PackageXmlFile})");
                        continue;
                    }

                    // GatherPackages sets this to null, so on the normal path it is read here.
                    if (package.PackageXml == null)
                    {
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                    }

                    // Logoff passes false: files are localized so later steps can find them, but
                    // no new shadow is made.
                    if (!createShadow) continue;

                    CreateShadowForDisk(chainKey, package);
                }
                else if (package.UseCacheMode)
                {
                    _logManager.WriteDebug($"Cache Mode detected; vhd path : {package.ParentVhdFile}");

                    string packageXmlFileName = package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1);
                    var packageXmlFilePathLocal = _fileSystem.Path.Combine(package.ChildVhdDir, packageXmlFileName);

                    if (!File.Exists(packageXmlFilePathLocal))
                    {
                        // Cache-mode downloads skip secondary paths, unlike the cloud branch.
                        DownloadRemoteFile(packageXmlFilePathLocal, package.PackageXmlFile, false);
                    }

                    string packageIcoFileName = package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1);
                    var packageIcoFilePathLocal = _fileSystem.Path.Combine(package.ChildVhdDir, packageIcoFileName);

                    if (!File.Exists(packageIcoFilePathLocal))
                    {
                        DownloadRemoteFile(packageIcoFilePathLocal, package.PackageIcoFile, false);
                    }

                    // Unlike the cloud branch, this key keeps the path's original separators.
                    string chainKey = package.ParentVhdFile;

                    // Reassign the local vhd path.  The local vhd path needs to be <full-path-to-vhds-folder>\<package-folder>\<vhdname>
                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = packageXmlFilePathLocal;
                    package.PackageIcoFile = packageIcoFilePathLocal;
                    
                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning($"Could not locate a valid local PackageXml file [cache mode] ({package.PackageXmlFile})");
                        continue;
                    }

                    if (package.PackageXml == null)
                    {
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                    }

                    if (!createShadow) continue;
                    
                    _logManager.WriteDebug($"Creating shadow for Cache Mode vhd : {package.ParentVhdFile}");
                    // Cache-mode shadows use the CreateShadowVhd overload with empty leading
                    // fields and the "cifs" kind, keyed on the original path, with the session and
                    // the package.xml modification date.
                    _brisatecContainerService.CreateShadowVhd("", "", "", "", chainKey, "cifs", package.ParentVhdFile, _sessionId, package.PackageXml.DateModified);
                }
            }
        }

        /// <summary>
        /// Copies a file from the primary location if it exists there; otherwise it copies from the
        /// first secondary path that exists. An existence check that throws is logged and treated
        /// as missing. If nothing is found, the method just returns, so callers test for the local
        /// file afterwards.
        /// </summary>
        [Log]
        protected virtual void DownloadRemoteFile(String localFilePath, String filePathFromPackage,
            Boolean checkSecondaryLocation = true)
        {
            var existsOnSecondary = false;
            try
            {
                existsOnSecondary = _fileSystem.File.Exists(filePathFromPackage);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + filePathFromPackage + " failed: check credentials.");
            }

            if (existsOnSecondary)
            {
                _logManager.WriteDebug("File exists remotely: downloading now");
                _fileSystem.File.Download(filePathFromPackage, localFilePath, true);
                return;
            }

            if (checkSecondaryLocation)
            {
                // The secondary list is looked up from the primary path, and the list's order
                // decides which copy wins.
                _logManager.WriteDebug("Target file " + filePathFromPackage + " not found.  Attempting secondary paths");
                var alternatePaths = _secondaryPath.Get(filePathFromPackage);
                if (alternatePaths != null && alternatePaths.Count > 0)
                {
                    foreach (var alternatePath in alternatePaths)
                    {
                        _logManager.WriteDebug("Attempting to find target file at secondary path " + alternatePath);
                        var existsOnBackupSecondaryPath = false;
                        try
                        {
                            existsOnBackupSecondaryPath = _fileSystem.File.Exists(alternatePath);
                        }
                        catch
                        {
                            _logManager.WriteDebug("Calling Exists for " + alternatePath + " failed: check credentials.");
                        }
                        if (existsOnBackupSecondaryPath)
                        {
                            _logManager.WriteDebug("Target file found at secondary path " + alternatePath);
                            _fileSystem.File.Download(alternatePath, localFilePath, true);
                            // only download from the winner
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
        }

        /// <summary>
        /// Builds one DiskShadow and hands it to the container service with the session id. The
        /// composite orders its backings like this: primary reachable, secondary A unreachable, B
        /// reachable gives [primary, B]; primary unreachable, A and B reachable gives [A, B,
        /// primary]; nothing reachable gives [primary]. It reads package.PackageXml.DateModified,
        /// which GetCloudPackages loads before calling.
        /// </summary>
        [Log]
        protected virtual void CreateShadowForDisk(string remoteVhdPath, Package package)
        {
            /*
             * This method handles the creation of a shadow-vhd for the following :
             * 1) A single remote path for the backing store (i.e. Cloud with no secondary config)
             * 2) Multiple remote paths for the backing store (i.e. Cloud + secondary config)
             * 
             * For item 2 above, a composite backing store is created and passed to the container service.
             * 
             */
            string parsedKey;
            bool existsAlready = false;

            List<DiskShadow> activeShadows = _brisatecContainerService.GetShadowedVhds();
            
            // First see if such a backing store already exists in the container
            if (activeShadows.Count > 0)
            {
                // Existing shadows store the parsed key rather than the full remote path, so the
                // key is parsed before comparing.
                _fileSystem.Path.Parse(remoteVhdPath, out _, out _, out parsedKey);

                if (activeShadows.Any(diskShadow =>
                    diskShadow.LocalPath == package.ParentVhdFile && diskShadow.RemotePath == parsedKey))
                {
                    existsAlready = true;
                }
            }
            
            if (existsAlready)
            {
                _logManager.WriteDebug("Found existing shadow for " + package.ParentVhdFile + "; Will not create a new shadow.");
                // we should not continue if the shadow already exists for the local path(package.ParentVhdFile)
                return;
            }
            
            DiskShadow diskShadow1;

            // Look for secondary paths :
            var alternativeBackingPaths = _secondaryPath.Get(remoteVhdPath);
            // Secondary paths are looked up for the remote parent, the same lookup
            // DownloadRemoteFile uses for sidecar files.
            if (alternativeBackingPaths != null && alternativeBackingPaths.Count > 0)
            {
                // If the alternative paths exist, the composite holds, in top down order, all accessible backing store paths
                _logManager.WriteDebug("Creating a list of secondary path information...");
                // Only the composite carries the local path; the backing entries describe remote
                // sources.
                diskShadow1 = new DiskShadow { Kind = "Composite", LocalPath = package.ParentVhdFile };

                var existsOnPrimaryBackingPath = false;

                // Create the primary as base DiskShadow data (this is the primary vhd path passed into this method)
                DiskShadow baseBackingDiskShadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);

                // Check to see if the primary backing is accessible.
                var primaryBackingFound = false;
                try
                {
                    primaryBackingFound = _fileSystem.File.Exists(remoteVhdPath);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + remoteVhdPath + " failed: check credentials.");
                }

                // A reachable primary goes first. A primary that cannot be confirmed is still
                // kept, but it is appended after all reachable secondaries.
                if (primaryBackingFound)
                {
                    _logManager.WriteDebug("Primary Backing exists at " + remoteVhdPath);
                    diskShadow1.BackingList.Add(baseBackingDiskShadow);
                    existsOnPrimaryBackingPath = true;
                }

                var hasFirstChoice = existsOnPrimaryBackingPath;

                // Secondaries that cannot be confirmed to exist are left out entirely, unlike the
                // primary.
                foreach (var alternativePath in alternativeBackingPaths)
                {
                    // Create Shadow data this alternate path
                    // Note : The local path is intentionally left blank, as we don't want more than
                    // the composite to have that value.
                    DiskShadow alternateDiskShadow = CreateDiskShadowData(alternativePath, string.Empty, package.PackageXml.DateModified,
                        package.PackageType == PackageType.LwCloud);

                    _logManager.WriteDebug($"Secondary path -{alternativePath} for {package.ParentVhdFile} getting added...");
                    if (alternateDiskShadow != null)
                    {
                        _logManager.WriteDebug("Shadow data successfully created for " + alternateDiskShadow.RemotePath);
                        // Add this endpoint only if it binary exists
                        var existsOnBackupSecondaryPath = false;
                        try
                        {
                            existsOnBackupSecondaryPath = _fileSystem.File.Exists(alternativePath);
                        }
                        catch
                        {
                            _logManager.WriteDebug("Calling Exists for " + alternativePath + " failed: check credentials.");
                        }
                        if (existsOnBackupSecondaryPath)
                        {
                            // Since priority is top down, the first accessible path goes first
                            // and every further one is appended below it.
                            if (!hasFirstChoice)
                            {
                                _logManager.WriteDebug($"Adding Secondary backing ({alternativePath}) as first choice due to missing primary backing");
                                hasFirstChoice = true;
                                diskShadow1.BackingList.Insert(0, alternateDiskShadow);
                            }
                            else
                            {
                                diskShadow1.BackingList.Add(alternateDiskShadow);
                            }
                        }
                    }
                }

                // If we did not find the primary backing, add it last.
                if (!existsOnPrimaryBackingPath)
                {
                    diskShadow1.BackingList.Add(baseBackingDiskShadow);
                }
            }
            else
            {
                // Otherwise, create a single endpoint based off the remoteVhdPath
                diskShadow1 = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
            }

            // Without secondary paths, the single backing is shadowed without any existence check.
            _brisatecContainerService.CreateShadowVhd(diskShadow1, _sessionId);
        }
        
        /// <summary>
        /// Describes one backing store. Path.Parse splits the path into a bucket or container name
        /// and a key, and the key becomes RemotePath. S3 paths get access keys, from AppCredentials
        /// for LwCloud packages and from _s3Credential otherwise. Azure paths get a connection
        /// string built from the account name and key. Google paths get their credentials JSON as
        /// Base64. Non-cloud paths are tagged cifs, and a cloud path of any other kind keeps
        /// DiskShadow's default Kind.
        /// </summary>
        private DiskShadow CreateDiskShadowData(string pathToShadow, string localPath, DateTime lastModified, bool isLwCloud = false)
        {
            // This method creates a diskshadow structure specifically to be used as a backing store
            _fileSystem.Path.Parse(pathToShadow, out _, out string bucketName, out string key);

            var region = _fileSystem.Directory.GetRegion(pathToShadow);
            DiskShadow diskShadowData = new DiskShadow()
            {
                Region = region,
                RemotePath = key,
                LocalPath = localPath,
                LastModifiedTicks = lastModified.ToUniversalTime().Ticks,
            };
            
            if (_fileSystem.Path.IsS3(pathToShadow))
            {
                if (isLwCloud) {
                    diskShadowData.AwsAccessKey = AppCredentials.AccessKey;
                    diskShadowData.AwsSecretKey = AppCredentials.SecretKey;
                } else {
                    diskShadowData.AwsAccessKey = _s3Credential.AccessKey;
                    diskShadowData.AwsSecretKey = _s3Credential.SecretKey;
                }
                diskShadowData.Kind = "s3";
                diskShadowData.BucketName = bucketName;
            }
            else if (_fileSystem.Path.IsAzure(pathToShadow))
            {
                // Standard Azure Storage connection-string fields joined by semicolons, with the
                // protocol fixed to https.
                diskShadowData.AzureCredential = "DefaultEndpointsProtocol=https;" +
                                                 "AccountName=" + _azureCredential.AccountName + ";" +
                                                 "AccountKey=" + _azureCredential.AccountKey;
                diskShadowData.Kind = "azureBlob";
                diskShadowData.AzureBlobContainerName = bucketName;
            }
            else if (_fileSystem.Path.IsGoogle(pathToShadow))
            {
                // The JSON text is encoded as UTF-8 bytes and then Base64, so the field holds
                // Base64 rather than raw JSON.
                var credentialsBytes = Encoding.UTF8.GetBytes(_googleCredential.CredentialsJson);
                var credentials64 = Convert.ToBase64String(credentialsBytes);

                diskShadowData.GoogleCredentialJson = credentials64;
                diskShadowData.Kind = "googlecloud";
                diskShadowData.BucketName = bucketName;
            }
            else if (!_fileSystem.Path.IsCloud(pathToShadow))
            {
                diskShadowData.Kind = "cifs";
            }

            return diskShadowData;
        }

        /// <summary>
        /// Sets UseJitCalcuated for each package. Jit is used only when it was requested, the local
        /// package.xml exists, the xml lists at least one link, and, at logon, the child mount
        /// folder is absent or empty. An error for one package is logged, turns jit off for it and
        /// does not stop the loop.
        /// </summary>
        [Log]
        protected virtual void CalcuatePackagesUseJit(List<Package> packages, Boolean logon)
        {
            foreach (var package in packages)
            {
                try
                {
                    if (!package.UseJitRaw)
                    {
                        package.UseJitDebugMessage = $"UseJit == false, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    if (!File.Exists(package.PackageXmlFile))
                    {
                        package.UseJitDebugMessage = $"package.xml does not exist, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    // Only at logon, a mount folder that already has content keeps the package on
                    // the traditional path. MountChildVhd will then also skip mounting, because
                    // the folder exists.
                    if (logon && Directory.Exists(package.ChildMountDir))
                    {
                        bool wasDirEmptyBeforeGetFilesAndDirectories;
                        try
                        {
                            // Files and subfolders are counted separately, and both must be zero
                            // for the folder to count as empty; a folder that cannot be listed
                            // counts as not empty.
                            wasDirEmptyBeforeGetFilesAndDirectories = (Directory.GetFiles(package.ChildMountDir).Length == 0 && Directory.GetDirectories(package.ChildMountDir).Length == 0);
                        }
                        catch
                        {
                            wasDirEmptyBeforeGetFilesAndDirectories = false;
                        }

                        if (!wasDirEmptyBeforeGetFilesAndDirectories)
                        {
                            package.UseJitDebugMessage = $"child mount directory is not empty, will not use jit";
                            package.UseJitCalcuated = false;
                            continue;
                        }
                    }

                    package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);

                    // The deserialization just above replaces any PackageXml loaded by
                    // GetCloudPackages. These links are what jit playback and jit reverse pass to
                    // the container service.
                    if (package.PackageXml.Links == null || package.PackageXml.Links.Count < 1)
                    {
                        package.UseJitDebugMessage = $"package.xml contains no link data, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    package.UseJitCalcuated = true;
                }
                catch (Exception ex)
                {
                    var debugMessage = $"CalcuatePackagesUseJit Error with {package.PackageXmlFile}: {ex.GetType().Name} {ex.Message}, will not use jit";
                    _logManager.WriteWarning(debugMessage);
                    package.UseJitDebugMessage = debugMessage;
                    package.UseJitCalcuated = false;
                }
            }
        }

        /// <summary>
        /// Uses a fresh set of Package objects and fetches only package.xml files for cloud
        /// parents. It returns the files that deserialize; failures are logged and skipped, so the
        /// result may be shorter than the package list.
        /// </summary>
        [Log]
        protected virtual List<PackageXml> GatherPackageXmls(IList<FlexAppDia> flexAppDias, String iniFileNameAndPathHash)
        {
            var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            GetCloudPackageXmls(packages);
            var packageXmls = new List<PackageXml>();

            foreach (var package in packages)
            {
                try
                {
                    packageXmls.Add(PackageXmlSerializer.Deserialize(package.PackageXmlFile));
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"GatherPackageXmls Error with {package.PackageXmlFile}: {ex.GetType().Name} {ex.Message}, will not gather xml");
                }
            }

            return packageXmls;
        }

        /// <summary>
        /// For jit packages, the container service plays the package from its link list with an
        /// icon and session. If that still fails after its retries, the package is switched to
        /// traditional, mounted and replayed from its folder. Traditional packages are replayed
        /// from ChildMountDir at once.
        /// </summary>
        [Log]
        protected virtual void ReplayPackage(Package package)
        {
            if (package.UseJitCalcuated)
            {
                var sessionId = _sessionId;
                // Session -1 is passed when GetSessionLock is false, that is, on single-user hosts
                // or when the user is the client service's user.
                if (!GetSessionLock())
                {
                    sessionId = -1;
                }

                var icoFileToUse = package.PackageIcoFile;

                var packageIcoFileExists = false;
                try
                {
                    packageIcoFileExists = _fileSystem.File.Exists(package.PackageIcoFile);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + package.PackageIcoFile + " failed: check credentials.");
                }

                // When _isPhotonAgentServiceInstalled is set and the icon exists, a non-local icon
                // is copied to LocalPackageIcoFile and that copy is used.
                if (_isPhotonAgentServiceInstalled && packageIcoFileExists)
                {
                    _logManager.WriteDebug($"photonagent detected, determining whether or not to copy ico file local");
                    _logManager.WriteDebug($"package.PackageIcoFile      : {package.PackageIcoFile}");
                    _logManager.WriteDebug($"package.LocalPackageIcoFile : {package.LocalPackageIcoFile}");

                    // For cloud and cache-mode packages, GetCloudPackages already set
                    // PackageIcoFile to this same local path, so no copy is made. Paths are
                    // compared case-insensitively.
                    if (package.PackageIcoFile != null && package.PackageIcoFile.Equals(package.LocalPackageIcoFile, StringComparison.OrdinalIgnoreCase))
                    {
                        _logManager.WriteDebug($"photonagent detected, but ico file is already local, no need to copy");
                    }
                    else
                    {
                        _logManager.WriteDebug($"photonagent detected, copying ico file local");
                        _fileSystem.File.Copy(package.PackageIcoFile, package.LocalPackageIcoFile, true);
                        icoFileToUse = package.LocalPackageIcoFile;
                    }
                }

                // The running executable's path is passed as the icon when the package icon cannot
                // be confirmed.
                if (!packageIcoFileExists)
                {
                    var debugAppIcon = Process.GetCurrentProcess().MainModule.FileName;
                    _logManager.WriteWarning($"could not find package ico file, passing default as {debugAppIcon}");
                    icoFileToUse = debugAppIcon;
                }

                try
                {
                    // Example: the random part is 1 to 1999, so the delay given to Retry.Action
                    // lies between 4001 and 5999, with 10 attempts.
                    int initialDelay = 4000;
                    int random = new Random().Next(1, 2000);

                    BrisaTec.ProfileUnity.Client.Framework.Common.Retry.Action(_logManager, 10, initialDelay + random, true, () =>
                    {
                        _brisatecContainerService.JitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir, package.ChildVhdFile, icoFileToUse, sessionId);
                    });
                }
                catch
                {
                    // UseJitCalcuated must be cleared before MountChildVhd, which returns early
                    // for jit packages.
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

        /// <summary>
        /// Jit packages are first reversed through the container service. A WebException is logged
        /// at debug level; any other exception goes to the caller and skips the rest. Otherwise
        /// ReverseDirectory follows for every package, and it does nothing when ChildMountDir is
        /// missing.
        /// </summary>
        [Log]
        protected virtual void ReversePackage(Package package)
        {
            if (package.UseJitCalcuated)
            {
                try
                {
                    _brisatecContainerService.ReverseJitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir, package.ChildVhdFile, package.PackageIcoFile);
                }
                catch (WebException webException)
                {
                    _logManager.WriteDebug($"ReverseJitPlayback exception {webException.GetType().Name} {webException.Message}");
                }
            }

            ReverseDirectory(package.ChildMountDir);
        }

        /// <summary>
        /// Replays each distinct bulk folder once, covering all children mounted beneath it, then
        /// sleeps the replay wait-after if it is positive.
        /// </summary>
        [Log]
        protected virtual void ReplayPackagesInBulkFromRoot(List<Package> packages)
        {
            var bulkMountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, bulkMountDirs, ReplayDirectory);
            if (_diaReplayWaitAfter > 0) Thread.Sleep(_diaReplayWaitAfter);
        }

        /// <summary>
        /// Replays each visible subfolder of the distinct bulk folders separately, as listed by
        /// GetMountDirs.
        /// </summary>
        [Log]
        protected virtual void ReplayPackagesInBulkFromSubDir(List<Package> packages)
        {
            var mountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList().SelectMany(GetMountDirs).ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, mountDirs, ReplayDirectory);
            if (_diaReplayWaitAfter > 0) Thread.Sleep(_diaReplayWaitAfter);
        }

        /// <summary>
        /// Works from the bulk folders only; children mounted singly are reversed by
        /// ReversePackage. A bulk folder that does not exist contributes nothing.
        /// </summary>
        [Log]
        protected virtual void ReversePackagesInBulk(List<Package> packages)
        {
            var mountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList().SelectMany(GetMountDirs).ToList();
            ForEach(_diaReverseBatchSize, _diaReverseBatchWait, mountDirs, ReverseDirectory);
            if (_diaReverseWaitAfter > 0) Thread.Sleep(_diaReverseWaitAfter);
        }

        /// <summary>
        /// Starts an asynchronous replay of the folder, with the session-lock flag from
        /// GetSessionLock. A missing folder is skipped.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ReplayDirectory(String dir)
        {
            if (!Directory.Exists(dir))
            {
                _logManager.WriteDebug("dir does not exist, will not replay");
                return;
            }

            _playerExeCommand.ReplayAsync(dir, GetSessionLock());
        }

        /// <summary>
        /// Missing folders are skipped and reverse errors are logged as warnings, so logoff
        /// continues.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ReverseDirectory(String dir)
        {
            if (!Directory.Exists(dir))
            {
                _logManager.WriteDebug("dir does not exist, will not reverse");
                return;
            }

            TryWarn(() => _playerExeCommand.Reverse(dir, true));
        }

        /// <summary>
        /// Service restarts happen only on a real logoff on a single-user host. Without the client
        /// service installed, only the container service is restarted. With it installed and run by
        /// a different user, both services are restarted. When the user is the service's user,
        /// nothing is restarted.
        /// </summary>
        [Log]
        protected virtual void HardReverse(Boolean realLogoff)
        {
            _logManager.WriteDebug($"realLogoff                 : {realLogoff}");
            _logManager.WriteDebug($"_isMultiUserEnv            : {_isMultiUserEnv}");
            _logManager.WriteDebug($"_isClientServiceInstalled  : {_isClientServiceInstalled}");
            _logManager.WriteDebug($"_isUserSameAsClientService : {_isUserSameAsClientService}");

            if (!realLogoff)
            {
                _logManager.WriteDebug($"realLogoff == false, skipping");
                return;
            }

            if (_isMultiUserEnv)
            {
                _logManager.WriteDebug($"_isMultiUserEnv == true, skipping");
                return;
            }

            if (!_isClientServiceInstalled)
            {
                _logManager.WriteDebug($"_isClientServiceInstalled == false, restarting container service");
                _prouNetCmdService.RestartContainerService();
                return;
            }

            if (_isUserSameAsClientService)
            {
                _logManager.WriteDebug($"_isUserSameAsClientService == true, skipping");
                return;
            }

            _logManager.WriteDebug($"_isUserSameAsClientService == false, restarting prou client service and container service");
            _prouNetCmdService.RestartClientAndContainerServices();
        }

        /// <summary>
        /// Lists the mount folders directly inside a bulk folder. Hidden folders and names
        /// containing "!!!!!" are skipped. A folder whose path contains the fixed marker string
        /// contributes its parent instead, which is the bulk folder itself. Duplicates are then
        /// removed, and a missing bulk folder gives an empty list.
        /// </summary>
        [Log]
        protected virtual List<String> GetMountDirs(String bulkMountDir)
        {
            var mountDirs = new List<String>();

            if (!Directory.Exists(bulkMountDir))
            {
                return mountDirs;
            }

            foreach (var mountDir in Directory.GetDirectories(bulkMountDir))
            {
                if (new DirectoryInfo(mountDir).Attributes.HasFlag(FileAttributes.Hidden))
                {
                    _logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + mountDir);
                }
                else if (mountDir.Contains("!!!!!"))
                {
                    _logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + mountDir);
                }
                else if (mountDir.Contains("2015-03-04UTC14-53-50-797-appdir-1"))
                {
                    // this is blah-PVD folder
                    mountDirs.Add(Directory.GetParent(mountDir).FullName);
                }
                else
                {
                    mountDirs.Add(mountDir);
                }
            }

            mountDirs = mountDirs.Distinct().ToList();

            return mountDirs;
        }

        /// <summary>
        /// True only on a multi-user host when the current user differs from the client service's
        /// user.
        /// </summary>
        private bool GetSessionLock()
        {
            var lockSession = _isMultiUserEnv;

            if (_isUserSameAsClientService) { lockSession = false; }

            return lockSession;
        }

        /// <summary>
        /// Mounts the child into ChildMountDir unless that folder already exists or the package is
        /// jit; an existing folder is taken as already mounted. The folder is created before
        /// mounting, and the mount is retried with MaxTries and SleepBetweenTriesInMs, with an
        /// unmount delegate also passed to Retry.Action.
        /// </summary>
        [Log]
        protected virtual void MountChildVhd(Package package)
        {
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

            if (!Directory.Exists(package.ChildMountDir))
            {
                Directory.CreateDirectory(package.ChildMountDir);
            }

            Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () =>
            {
                _vhdExeCommand.Mount(package.ChildVhdFile, package.ChildMountDir);
            },() => {
                _vhdExeCommand.Unmount(package.ChildVhdFile, true);
            });
        }

        /// <summary>
        /// Keyed on the child vhd file: if the file is gone, nothing is unmounted and the mount
        /// folder is kept. Otherwise the child is unmounted and its mount folder removed without
        /// throwing.
        /// </summary>
        [Log]
        protected virtual void UnmountChildVhd(Package package)
        {
            if (!File.Exists(package.ChildVhdFile))
            {
                _logManager.WriteDebug("child vhd file does not exist, will not unmount");
                return;
            }

            _vhdExeCommand.Unmount(package.ChildVhdFile, true);
            TryDelete(package.ChildMountDir, false);
        }

        /// <summary>
        /// For each bulk folder, previous content is deleted, the folder is recreated, and its
        /// packages are mounted _diaMountInBulk at a time into that one folder. Example: 25
        /// packages of one FlexAppDia with bulk 10 give mounts of 10, 10 and 5.
        /// </summary>
        [Log]
        protected virtual List<Package> MountChildVhdsInBulk(List<Package> packages)
        {
            var successfulChildVhds = new List<Package>();

            // Grouping by BulkMountDir keeps each FlexAppDia's children together in their shared
            // folder.
            foreach (var bulkMountDirGroup in packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList()))
            {
                var bulkMountDir = bulkMountDirGroup.Key;
                var childVhdsInBulk = bulkMountDirGroup.Value;

                if (Directory.Exists(bulkMountDir))
                {
                    Directory.Delete(bulkMountDir, true);
                }

                Directory.CreateDirectory(bulkMountDir);

                foreach (var batch in Batch(childVhdsInBulk, _diaMountInBulk))
                {
                    try
                    {
                        Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () =>
                        {
                            _vhdExeCommand.Mount(batch.Select(x => x.ChildVhdFile).ToList(), bulkMountDir);
                        }, () =>
                        {
                            foreach (var package in batch)
                            {
                                _vhdExeCommand.Unmount(package.ChildVhdFile, true);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // A batch that still fails after retries is skipped as a whole, so all of
                        // its packages count as unsuccessful.
                        _logManager.WriteWarning($"MountChildVhdsInBulk {bulkMountDir} {ex.GetType().Name} {ex.Message}");
                        continue;
                    }

                    successfulChildVhds.AddRange(batch);
                }
            }

            if (_diaMountWaitAfter > 0) Thread.Sleep(_diaMountWaitAfter);
            return successfulChildVhds;
        }

        /// <summary>
        /// Mounts children one at a time or in parallel, following the mount batch tuning. The
        /// result list is locked because ForEach may call the body on several threads, so its order
        /// can differ from the input.
        /// </summary>
        [Log]
        protected virtual List<Package> MountChildVhds(List<Package> packages)
        {
            var successfulPackages = new List<Package>();

            ForEach(_diaMountBatchSize, _diaMountBatchWait, packages, package =>
            {
                try
                {
                    MountChildVhd(package);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"MountChildVhds {package.ParentVhdFile} {ex.GetType().Name} {ex.Message}");
                    return;
                }

                lock (successfulPackages) { successfulPackages.Add(package); }
            });

            if (_diaMountWaitAfter > 0) Thread.Sleep(_diaMountWaitAfter);
            return successfulPackages;
        }

        /// <summary>
        /// Removes each distinct bulk folder once; a failure after retries only logs a warning.
        /// </summary>
        [Log]
        protected virtual void DeleteBulkMountDirs(List<Package> packages)
        {
            var bulkMountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();

            foreach (var bulkMountDir in bulkMountDirs)
            {
                if (Directory.Exists(bulkMountDir))
                {
                    TryDelete(bulkMountDir, false);
                }
            }
        }

        /// <summary>
        /// Creates the child from ParentVhdFile unless the child file already exists, so a child
        /// left from an earlier logon is reused. If the file is still missing after the retried
        /// command, FileNotFoundException is thrown, and the callers count the package as failed.
        /// </summary>
        [Log]
        protected virtual void CreateChildVhd(Package package)
        {
            if (File.Exists(package.ChildVhdFile))
            {
                _logManager.WriteDebug("child vhd file already exists, will not create");
                return;
            }

            if (!Directory.Exists(package.ChildVhdDir))
            {
                Directory.CreateDirectory(package.ChildVhdDir);
            }

            Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () =>
            {
                _vhdExeCommand.CreateChild(package.ParentVhdFile, package.ChildVhdFile);
            });

            if (!File.Exists(package.ChildVhdFile))
            {
                throw new FileNotFoundException("CreateChildVhd " + package.ChildVhdFile);
            }
        }

        /// <summary>
        /// Deletes the whole ChildVhdDir, which also holds the downloaded xml and icon and the user
        /// token files. On multi-user hosts, LogoffPackage calls this only when no tokens remain.
        /// </summary>
        [Log]
        protected virtual void DeleteChildVhd(Package package)
        {
            if (!Directory.Exists(package.ChildVhdDir))
            {
                _logManager.WriteDebug("child vhd dir does not exist, will not delete");
                return;
            }

            TryDelete(package.ChildVhdDir, false);
        }

        /// <summary>
        /// Creates children under the create-child tuning and returns only those that succeeded.
        /// Each failure is logged and skipped, and the list is locked for parallel calls.
        /// </summary>
        [Log]
        protected virtual List<Package> CreateChildVhds(List<Package> packages)
        {
            var sucessfulPackages = new List<Package>();

            ForEach(_diaCreateChildBatchSize, _diaCreateChildBatchWait, packages, package =>
            {
                try
                {
                    CreateChildVhd(package);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"CreateChildVhds {package.ParentVhdFile} {ex.GetType().Name} {ex.Message}");
                    return;
                }

                lock (sucessfulPackages) { sucessfulPackages.Add(package); }
            });

            if (_diaCreateChildWaitAfter > 0) Thread.Sleep(_diaCreateChildWaitAfter);
            return sucessfulPackages;
        }

        /// <summary>
        /// Counts *.token files directly in ChildVhdDir; a missing folder counts as 0.
        /// LogoffPackage deletes the caller's own token first, so the count is other users.
        /// </summary>
        [Log]
        protected virtual Int32 CountUserTokens(Package package)
        {
            if (!Directory.Exists(package.ChildVhdDir))
            {
                _logManager.WriteDebug("child vhd dir does not exist, so usage is 0");
                return 0;
            }

            return Directory.GetFiles(package.ChildVhdDir, "*.token", SearchOption.TopDirectoryOnly).Length;
        }

        /// <summary>
        /// The token is an empty file; only its name, the user SID, matters. An existing token is
        /// deleted and written again.
        /// </summary>
        [Log]
        protected virtual void WriteUserToken(Package package)
        {
            if (File.Exists(package.UserTokenFile))
            {
                File.Delete(package.UserTokenFile);
            }

            File.WriteAllText(package.UserTokenFile,"");
        }

        /// <summary>
        /// Removes only the current user's token; a missing token is not an error.
        /// </summary>
        [Log]
        protected virtual void DeleteUserToken(Package package)
        {
            if (!File.Exists(package.UserTokenFile))
            {
                _logManager.WriteDebug("user token file does not exist, will not delete");
                return;
            }

            File.Delete(package.UserTokenFile);
        }

        /// <summary>
        /// Runs the action under a machine-wide named mutex. The Global\ prefix shares the name
        /// across all sessions, and the parent path hash makes it per package. A TimeoutException
        /// from MutexUtil.MutexLock, given 900000 here, is logged and not rethrown; other
        /// exceptions propagate.
        /// </summary>
        [Log]
        protected virtual void LockPackage(Package package, Action action)
        {
            try
            {
                MutexUtil.MutexLock(@"Global\flexappdia-" + package.ParentVhdFileNameMd5, 900000, _logManager, action);
            }
            catch (TimeoutException timeoutEx)
            {
                _logManager.WriteError(timeoutEx);
            }
        }

        /// <summary>
        /// Copies the ini to a GUID-named file in a fixed subfolder of the environment temp folder.
        /// It then starts the client executable asynchronously in logon mode for this module, with
        /// AsyncModule True, the current filter results and the copy's path. If the source ini
        /// cannot be confirmed, no copy is made, but the path is still passed.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void LaunchModuleInSeparateAsyncProcess()
        {
            var tempFolder = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");

            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }

            // A new GUID per launch gives each relaunched process its own file, which it deletes
            // itself.
            var iniFile = Path.Combine(tempFolder, Guid.NewGuid().ToString() + ".ini");

            var iniFileExistsOnSource = false;
            try
            {
                iniFileExistsOnSource = _fileSystem.File.Exists(_settingsManager.Ini);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + _settingsManager.Ini + " failed: check credentials.");
            }

            if (iniFileExistsOnSource)
            {
                _fileSystem.File.Download(_settingsManager.Ini, iniFile, true);
            }

            var exe = _appPaths.ProfileUnityNetClientExe;
            // The ini path is quoted so that spaces in the temp folder path survive argument
            // parsing.
            var args = $"/LogPerModule False /Mode Logon /Module FlexAppDIA /AsyncModule True /FilterResults {_settingsManager.FilterResults} /Ini \"{iniFile}\"";

            _logManager.WriteDebug("exe  : " + exe);
            _logManager.WriteDebug("args : " + args);

            _commandLineManager.RunAsync(exe, args);
        }

        /// <summary>
        /// Sets the hidden attribute if it is missing and adds an allow rule giving the built-in
        /// Users group full control. With container and object inheritance plus InheritOnly, the
        /// rule applies to files and subfolders inside, not to the folder itself. The rule is added
        /// on every call.
        /// </summary>
        [Log(Args = true)]
        protected virtual void HideAndSetDirectoryPermissions(String directory)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            var dirInfo = new DirectoryInfo(directory);

            if (!dirInfo.Attributes.HasFlag(FileAttributes.Hidden))
            {
                _logManager.WriteDebug("hiding directory");
                dirInfo.Attributes |= FileAttributes.Hidden;
            }

            _logManager.WriteDebug("setting directory permissions");
            var dSecurity = dirInfo.GetAccessControl();
            var id = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            dSecurity.AddAccessRule(new FileSystemAccessRule(id, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
            dirInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Recursive delete retried up to MaxTries times, pausing SleepBetweenTriesInMs between
        /// attempts. If the folder still exists afterwards, a warning is logged, and an exception
        /// is thrown only when throwError is true.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryDelete(String directory, Boolean throwError)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, false, () =>
            {
                // The inner check lets a later attempt end quietly once the folder is gone,
                // instead of Directory.Delete throwing DirectoryNotFoundException.
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            });

            if (Directory.Exists(directory))
            {
                _logManager.WriteWarning($"unable to delete dir max tries exceeded");

                if (throwError)
                {
                    throw new Exception($"unable to delete directory {directory}");
                }
            }
        }

        /// <summary>
        /// Runs the action and discards any exception without logging.
        /// </summary>
        private void TryEat(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs the action and turns any exception into a one-line warning with its type and
        /// message, so the caller carries on with its next step.
        /// </summary>
        private void TryWarn(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"{ex.GetType().Name} {ex.Message}");
            }
        }

        /// <summary>
        /// Edits an XML config in place. Under configuration, applicationSettings and
        /// JitCut.Properties.Settings, it finds the setting named Validate and writes "True" or
        /// "False" into its value element. A missing element makes First throw; the exception is
        /// caught and logged as warnings, and the file is not saved.
        /// </summary>
        [Log(Args = true)]
        protected virtual void SetJitCutConfig(String file, Boolean validate)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            try
            {
                var doc = XDocument.Load(file);

                var rowElement = doc.Descendants("configuration")
                    .First()
                    .Descendants("applicationSettings")
                    .First()
                    .Descendants("JitCut.Properties.Settings")
                    .First()
                    .Descendants("setting")
                    .First(x => (
                            x.Attribute("name") is XAttribute rowNameAttribute && rowNameAttribute.Value == "Validate"))
                    .Descendants("value")
                    .First();

                if (rowElement != null)
                {
                    rowElement.Value = validate.ToString();
                }

                // Saved only when every lookup above succeeded.
                doc.Save(file);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"a problem occured setting the jitcutconfig file={file}");
                _logManager.WriteWarning(ex);
            }
        }

        /// <summary>
        /// Groups items by index divided by size. Example: 7 items with size 3 give [0,1,2],
        /// [3,4,5] and [6]. Size must be positive; ForEach calls it only with values above 0, and
        /// MountChildVhdsInBulk only with values above 1.
        /// </summary>
        private static List<List<T>> Batch<T>(IEnumerable<T> source, Int32 size)
        {
            return source.Select((item, inx) => new
            {
                item,
                inx
            }).GroupBy(x => x.inx / size).Select(g => g.Select(x => x.item).ToList()).ToList();
        }

        /// <summary>
        /// A batchsize below 0 runs sequentially in order, and 0 runs every item through one
        /// Parallel.ForEach. A positive value runs batches one after another, each batch in
        /// parallel, sleeping batchwait after every batch including the last. Example: 7 items,
        /// batchsize 3 and batchwait 500 give parallel rounds of 3, 3 and 1, each followed by a 500
        /// ms pause.
        /// </summary>
        private void ForEach<TSource>(Int32 batchsize, Int32 batchwait, IEnumerable<TSource> source, Action<TSource> body)
        {
            if (batchsize < 0)
            {
                // simple non-parallel foreach
                foreach (var s in source)
                {
                    body(s);
                }
            }
            else if (batchsize == 0)
            {
                // simple parallel foreach
                Parallel.ForEach(source, body);
            }
            else
            {
                // batch parallel foreach
                foreach (var batch in Batch(source, batchsize))
                {
                    // Parallel.ForEach returns only after every item finishes, so each batch
                    // completes before the wait and the next batch.
                    Parallel.ForEach(batch, body);

                    if (batchwait > 0)
                    {
                        Thread.Sleep(batchwait);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a case-insensitive "key=value;key=value" string for bulk, batchsize, batchwait
        /// and waitafter. Every output starts at -9999 and stays there when the string is null or
        /// empty, the key is absent, or the value is not an integer. Callers treat any value below
        /// -1 as a request for the default. Unknown keys are ignored and a repeated key keeps its
        /// last value. Example: "BatchSize=4;Foo=1;BatchWait=x" gives batchsize 4 and -9999 for the
        /// rest.
        /// </summary>
        private void TranslateTuning(String tuning, out Int32 bulk, out Int32 batchsize, out Int32 batchwait,
            out Int32 waitafter)
        {
            bulk = -9999;
            batchsize = -9999;
            batchwait = -9999;
            waitafter = -9999;

            try
            {
                if (String.IsNullOrEmpty(tuning))
                {
                    return;
                }

                tuning = tuning.ToLowerInvariant();
                var splitLetter = ";";
                // RemoveEmptyEntries drops empty segments, so "bulk=2;;" yields a single part.
                var parts = tuning.Split(new[] { splitLetter }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 0)
                {
                    return;
                }

                foreach (var part in parts)
                {
                    // Replace strips the key text before parsing; a value that is not an integer
                    // fails TryParse and keeps the -9999 sentinel.
                    if (part.StartsWith("bulk="))
                    {
                        if (Int32.TryParse(part.Replace("bulk=", ""), out var parsed))
                        {
                            bulk = parsed;
                        }

                        continue;
                    }

                    if (part.StartsWith("batchsize="))
                    {
                        if (Int32.TryParse(part.Replace("batchsize=", ""), out var parsed))
                        {
                            batchsize = parsed;
                        }

                        continue;
                    }

                    if (part.StartsWith("batchwait="))
                    {
                        if (Int32.TryParse(part.Replace("batchwait=", ""), out var parsed))
                        {
                            batchwait = parsed;
                        }

                        continue;
                    }

                    if (part.StartsWith("waitafter="))
                    {
                        if (Int32.TryParse(part.Replace("waitafter=", ""), out var parsed))
                        {
                            waitafter = parsed;
                        }

                        continue;
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
