/*
 * Attaches application package VHDs for the current user at logon and detaches them at logoff. On
 * the first call, Logon starts a second copy of the client with AsyncModule set, and that copy
 * re-enters Logon to do the real work. The work gathers one Package per configured entry, brings
 * cloud or cache-mode copies local and registers shadows for them, and decides per package whether
 * JIT playback applies. It then creates a child VHD per package, mounts it and replays it, either
 * one package at a time or in bulk according to tuning settings. Logoff walks the same packages in
 * reverse. LoadMachineData must fill the machine-state and tuning fields before any of this reads
 * them.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Credential.LwCloud;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// Package logic is spread over virtual members so each step can be overridden on its own.
    /// Apart from the injected services, the shared state is the set of fields that LoadMachineData
    /// fills; every Logon or Logoff run reloads them before use.
    /// </summary>
    internal class FlexAppDiaModule_6_8_1 : IFlexAppDiaModule_6_8_1
    {
        /// <summary>
        /// Working state for one package entry. GatherPackages creates it, and later steps change
        /// it in place: GetCloudPackages points the VHD, xml and ico paths at local copies, and
        /// CalcuatePackagesUseJit fills PackageXml and UseJitCalcuated.
        /// </summary>
        internal class Package
        {
            public bool UseCacheMode { get; set; }
            public string ParentVhdFile { get; set; }
            /// <summary>
            /// Hash of ParentVhdFile, taken before GetCloudPackages rewrites that path.
            /// ChildVhdDir, ChildMountDir and the package mutex name are built from it, so every
            /// session using the same parent path shares those locations.
            /// </summary>
            public string ParentVhdFileNameMd5 { get; set; }
            public string PackageXmlFile { get; set; }
            public string PackageIcoFile { get; set; }
            public string ChildMountDir { get; set; }
            /// <summary>
            /// Shared by every package that came from the same FlexAppDia entry, as
            /// FlexAppDiaTempVhdMount\&lt;ini hash&gt;\&lt;entry index&gt;. Bulk mounting puts
            /// several child VHDs under this one folder.
            /// </summary>
            public string BulkMountDir { get; set; }
            /// <summary>
            /// Named after the current user's SID, so each user leaves at most one token per
            /// package. CountUserTokens counts these files to decide whether a shared package can
            /// be torn down.
            /// </summary>
            public string UserTokenFile { get; set; }
            public string LocalPackageIcoFile { get; set; }
            public string ChildVhdDir { get; set; }
            public string ChildVhdFile { get; set; }
            public bool IsPackageAlreadyInstalled { get; set; }
            /// <summary>
            /// The JIT flag as configured. UseJitCalcuated below is the result after
            /// CalcuatePackagesUseJit has checked the xml and the mount directory, and only that
            /// result drives playback and reversal.
            /// </summary>
            public bool UseJitRaw { get; set; }
            public bool UseJitCalcuated { get; set; }
            public string UseJitDebugMessage { get; set; }
            public PackageXml PackageXml { get; set; }
            public PackageType PackageType { get; set; }
        }

        /// <summary>
        /// Used with SleepBetweenTriesInMs in the Retry.Action calls that create and mount child
        /// VHDs and delete directories.
        /// </summary>
        private const int MaxTries = 5;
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
        private readonly S3Configuration _s3Configuration;
        private readonly S3Credential _s3Credential;
        private readonly ISettingsManager _settingsManager;
        private readonly IShortcutCleanupExe _shortcutCleanupExe;
        private readonly IVhdExeCommand _vhdExeCommand;
        private readonly ISecondaryPath _secondaryPath;
        /// <summary>
        /// Filled by LoadPerformanceTuning. Batch sizes feed ForEach: -1 runs items one after
        /// another, 0 runs them all in parallel, and n above 0 runs parallel batches of n. Batch
        /// waits and wait-afters are Thread.Sleep milliseconds. The mount and replay bulk values
        /// choose the bulk strategy.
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
        /// These flags stay false until LoadMachineData runs. GetSessionLock, HardReverse and the
        /// multi-user branches read them, so they must be loaded first.
        /// </summary>
        private bool _isClientServiceInstalled;
        private bool _isContainerServiceRunning;
        private bool _isMultiUserEnv;
        private bool _isPhotonAgentServiceInstalled;
        private bool _isUserSameAsClientService;
        /// <summary>
        /// Stays -1 until LoadSessionId runs. ReplayPackage also sends -1 to JitPlayback when
        /// GetSessionLock is false.
        /// </summary>
        private int _sessionId = -1;

        /// <summary>
        /// Only stores the dependencies. No machine data or tuning is read here, so Logon and
        /// Logoff each call LoadMachineData themselves.
        /// </summary>
        public FlexAppDiaModule_6_8_1(ILogManager logManager, ICloudFileSystemReadOnly fileSystem,
            IFilterModule filterModule, IVhdExeCommand vhdExeCommand, IPlayerExeCommand playerExeCommand,
            IComputerInfo computerInfo, ISettingsManager settingsManager, IModuleErrorHandler moduleErrorHandler,
            ICommandLineManager commandLineManager, IAppPaths appPaths, IBrisatecContainerService brisatecContainerService,
            IHashManager hashManager, IProuNetClientService prouNetClientService,
            IFlexAppDiaShortcutManager flexAppDiaShortcutManager, IShortcutCleanupExe shortcutCleanupExe,
            IFlexAppDiaSettings flexAppDiaSettings, IPhotonAgentService photonAgentService,
            S3Credential s3Credential, S3Configuration s3Configuration, AzureCredential azureCredential,
            GoogleCredential googleCredential, IProuNetCmdService prouNetCmdService, ISecondaryPath secondaryPath)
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
        /// Runs in two passes. With AsyncModule off, it only starts a separate process. That
        /// process has AsyncModule on, so it re-enters this branch and does the real work: an
        /// optional cleanup logoff, then the logon, then shortcut registration. Shortcut cleanup
        /// runs in both passes unless the photon agent service is installed, even when no entry
        /// passed its filter.
        /// </summary>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                if (_settingsManager.AsyncModule)
                {
                    // Removes the ini file named by the settings before any package work.
                    // LaunchModuleInSeparateAsyncProcess gives each spawned process its own
                    // GUID-named copy through /Ini.
                    if (_settingsManager.AsyncModule && File.Exists(_settingsManager.Ini))
                        File.Delete(_settingsManager.Ini);

                    // Must come before LogoffDias and LogonDias, because both read the multi-user
                    // flag, the session id and the tuning fields this fills.
                    LoadMachineData();

                    //do not logoff on multi-user system
                    if (!_isMultiUserEnv) LogoffDias(flexAppDias, iniFileNameAndPathHash, false);
                    else _logManager.WriteDebug("_isMultiUserEnv==true, skipping prelogon logoff");

                    // On a single-user machine this follows a logoff pass with realLogoff false.
                    // That pass reverses and removes leftovers from an earlier session but skips
                    // HardReverse and shortcut-target removal.
                    LogonDias(flexAppDias, iniFileNameAndPathHash);
                    ManageShortcuts(flexAppDias, iniFileNameAndPathHash);
                }
                else
                {
                    // In this pass no machine data is loaded and no package is touched; the
                    // spawned process does that work.
                    LaunchModuleInSeparateAsyncProcess();
                }
            }

            // The photon agent check runs whether or not processing happened above. When the agent
            // is installed, shortcut cleanup is skipped in both the launching and the async pass.
            if (_photonAgentService.IsInstalled())
            {
                _logManager.WriteDebug("appstream detected, will not run shortcut cleanup");
                return;
            }

            _shortcutCleanupExe.RunAsync(true);
        }

        /// <summary>
        /// A real logoff runs in the calling process, with no async split. Passing true lets
        /// HardReverse restart services and removes the shortcut targets registered at logon.
        /// </summary>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                LoadMachineData();
                LogoffDias(flexAppDias, iniFileNameAndPathHash, true);
            }
        }

        /// <summary>
        /// Returns true only when the list is non-empty and at least one entry's filter passes. For
        /// example, entries with filters false and true return true; ProcessFilters later drops the
        /// first entry.
        /// </summary>
        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
        {
            if (!flexAppDias.Any())
                return false;

            return flexAppDias.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        /// Filters entries, starts the container service if needed and prepares hidden mount
        /// folders. It then gathers packages, fetches cloud copies and creates shadows, decides
        /// JIT, and logs on. On a multi-user machine each package goes alone through LogonPackage
        /// under its mutex. Otherwise JIT packages go one by one and the rest go in bulk, unless
        /// exactly one remains. Finally it sets Validate to True in the JitCut exe config.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void LogonDias(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            flexAppDias = ProcessFilters(flexAppDias);
            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            // The running flag is read once in LoadMachineData and not refreshed after Start, so
            // later checks in the same run still see the old value.
            if (!_isContainerServiceRunning)
                _brisatecContainerService.Start();

            HideOldRootMountDirs();
            CreateAndHideRootMountDir();

            var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            GetCloudPackages(packages);
            // Must follow GetCloudPackages. The JIT checks test File.Exists on PackageXmlFile,
            // which only points at the local copy after that step.
            CalcuatePackagesUseJit(packages, true);

            // OrderByDescending on a bool puts JIT packages first and keeps the original order
            // inside each group. For example, [A non-JIT, B JIT, C non-JIT] becomes [B, A, C].
            packages = SortPackages(packages);
            LogPackages(packages);

            if (_isMultiUserEnv)
            {
                LogonPackages(packages);
            }
            else
            {
                var jitPackages = packages.Where(x => x.UseJitCalcuated).ToList();
                var notJitPackages = packages.Where(x => !x.UseJitCalcuated).ToList();
                LogonPackages(jitPackages);

                // A single non-JIT package goes through the per-package path. Two or more go
                // through the bulk pipeline. An empty list also reaches LogonPackagesInBulk, which
                // returns at once.
                if (notJitPackages.Count == 1)
                    LogonPackages(notJitPackages);
                else
                    LogonPackagesInBulk(notJitPackages);
            }

            SetJitCutConfig(_appPaths.JitCutExeConfig, true);
        }

        [Log]
        protected virtual void LogonPackages(List<Package> packages)
        {
            // Uses the logon batch settings. With the defaults that LoadPerformanceTuning produces
            // for an unset value (-1), the packages are processed one after another on this
            // thread.
            ForEach(_diaLogonBatchSize, _diaLogonBatchWait, packages, LogonPackage);
        }

        /// <summary>
        /// Runs create, mount and replay for one package. MountChildVhd returns early for JIT
        /// packages, so those go straight from child creation to JitPlayback. Any exception is
        /// logged and swallowed, so one failed package does not stop the ForEach over the others.
        /// </summary>
        [Log]
        protected virtual void LogonPackage(Package package)
        {
            try
            {
                if (_isMultiUserEnv)
                {
                    // The mutex is keyed on the parent path hash, so sessions handling the same
                    // package take turns. The user's token is written inside the lock, after
                    // replay, so LogoffPackage in another session counts it correctly.
                    LockPackage(package,
                        () =>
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
        /// A staged pipeline where each stage returns only the packages that succeeded. Create
        /// child VHDs, then mount (in shared bulk folders when _diaMountInBulk is above 1, else one
        /// folder per package), then replay. Packages lost at any stage are reversed, logged off,
        /// have their bulk folders deleted, and get one more try through LogonPackage.
        /// </summary>
        [Log]
        protected virtual void LogonPackagesInBulk(List<Package> packages)
        {
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            var goodpackages = CreateChildVhds(packages);

            // With a bulk value above 1, up to that many child VHDs are mounted per command into
            // each BulkMountDir. A value of 1 or less mounts each child into its own
            // ChildMountDir.
            if (_diaMountInBulk > 1)
                goodpackages = MountChildVhdsInBulk(goodpackages);
            else
                goodpackages = MountChildVhds(goodpackages);

            // Replay must read from wherever the mount went. Per-package mounts are replayed from
            // each ChildMountDir. Bulk mounts are replayed per BulkMountDir when _diaReplayInBulk
            // is 1, or per subfolder otherwise. With untuned settings, mount bulk becomes 10 and
            // replay bulk becomes 0, which means bulk mounting with subfolder replay.
            if (_diaMountInBulk <= 1)
                ForEach(_diaReplayBatchSize, _diaReplayBatchWait, goodpackages.Select(x => x.ChildMountDir).ToList(), ReplayDirectory);
            else if (_diaReplayInBulk == 1)
                ReplayPackagesInBulkFromRoot(goodpackages);
            else
                ReplayPackagesInBulkFromSubDir(goodpackages);

            // Package does not override Equals, so Except compares references. This works because
            // every stage returns the same Package instances it was given.
            var badpackages = packages.Except(goodpackages).ToList();

            //try to recover
            if (badpackages.Count > 0)
            {
                // The failed packages get the full logoff treatment first, so the second try
                // starts from a clean child VHD folder and mount folder.
                _logManager.WriteWarning("some packages failed to playback, attempting to clean up...");

                //cleanup after failure
                ReversePackagesInBulk(badpackages);
                badpackages.ForEach(LogoffPackage);
                // Removes the whole BulkMountDir of each failed package with its contents. The
                // retry below uses LogonPackage, which mounts into ChildMountDir instead.
                DeleteBulkMountDirs(badpackages);

                //run one more time
                _logManager.WriteWarning("attempting one more time to playback failed packages...");
                // There is only one retry. A second failure is logged inside LogonPackage and the
                // package stays unavailable for this logon.
                badpackages.ForEach(LogonPackage);
            }
        }

        /// <summary>
        /// Mirrors LogonDias in reverse. GetCloudPackages is called with createShadow false, so
        /// paths become local without registering new shadows. JIT is decided with logon false, so
        /// a mounted, non-empty folder does not turn JIT off. Bulk folders are reversed before the
        /// per-package teardown, and the bulk folders are deleted after it.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void LogoffDias(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool realLogoff)
        {
            flexAppDias = ProcessFilters(flexAppDias);
            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            if (!_isContainerServiceRunning)
                _brisatecContainerService.Start();

            var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
            GetCloudPackages(packages, false);
            CalcuatePackagesUseJit(packages, false);
            LogPackages(packages);

            ReversePackagesInBulk(packages);
            LogoffPackages(packages);

            DeleteBulkMountDirs(packages);
            // Does nothing when realLogoff is false, which is how Logon's cleanup pass avoids
            // restarting services.
            HardReverse(realLogoff);

            // Only a real logoff withdraws the shortcut targets that ManageShortcuts registered at
            // logon.
            if (realLogoff) _flexAppDiaShortcutManager.RemoveValidTargets();
        }

        [Log]
        protected virtual void LogoffPackages(List<Package> packages)
        {
            ForEach(_diaLogoffBatchSize, _diaLogoffBatchWait, packages, LogoffPackage);
        }

        /// <summary>
        /// Only cloud, LwCloud and cache-mode packages had shadows registered by GetCloudPackages.
        /// By now ParentVhdFile is the local path inside ChildVhdDir that the shadow was registered
        /// under.
        /// </summary>
        [Log]
        protected virtual void CleanupShadowedVhd(Package package)
        {
            if ((package.PackageType == PackageType.Cloud || package.PackageType == PackageType.LwCloud) || package.UseCacheMode)
            {
                _brisatecContainerService.DeleteShadowVhd(package.ParentVhdFile);
            }
        }

        /// <summary>
        /// On a multi-user machine, the user's token is removed under the package mutex, and the
        /// package is torn down only when no other user's token remains. Every step is wrapped in
        /// TryWarn, so a failed reverse still lets unmount, delete and shadow cleanup run, in that
        /// order.
        /// </summary>
        [Log]
        protected virtual void LogoffPackage(Package package)
        {
            if (_isMultiUserEnv)
                LockPackage(package, () =>
                {
                    DeleteUserToken(package);
                    var usage = CountUserTokens(package);
                    if (usage > 0)
                        _logManager.WriteDebug(
                            $"package usage is {usage}, dont need to uninstall");
                    else
                    {
                        // Reverse must precede unmount, and unmount must precede deleting
                        // ChildVhdDir, because the child VHD file inside that folder is still
                        // attached until Unmount runs.
                        TryWarn(() => ReversePackage(package));
                        TryWarn(() => UnmountChildVhd(package));
                        TryWarn(() => DeleteChildVhd(package));
                        TryWarn(() => CleanupShadowedVhd(package));
                    }
                });
            else
            {
                TryWarn(() => ReversePackage(package));
                TryWarn(() => UnmountChildVhd(package));
                TryWarn(() => DeleteChildVhd(package));
                TryWarn(() => CleanupShadowedVhd(package));
            }
        }

        /// <summary>
        /// Uses the list it receives, without ProcessFilters, and reads the package xml files again
        /// through its own GatherPackages pass. Only cloud xml files are downloaded here. The links
        /// of every xml that loads are handed to the shortcut manager as valid targets.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ManageShortcuts(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            var packagexmls = GatherPackageXmls(flexAppDias, iniFileNameAndPathHash);
            if (packagexmls == null || packagexmls.Count == 0)
            {
                _logManager.WriteDebug("no package xmls, will not process");
                return;
            }

            _logManager.WriteDebug("package xmls:");
            packagexmls.ForEach(x =>
            {
                _logManager.WriteDebug($"   {x.DisplayName}");
                // Links may be null for a package without shortcuts; the null-conditional call
                // just skips logging for it.
                x.Links?.ForEach(y => { _logManager.WriteDebug($"      {y.Location}"); });
            });

            _flexAppDiaShortcutManager.AddToValidTargets(packagexmls);
        }

        /// <summary>
        /// Keeps, in their original order, the entries whose filter passes and that list at least
        /// one package. The order matters because GatherPackages numbers the BulkMountDir folders
        /// by an entry's position in this returned list.
        /// </summary>
        [Log]
        protected virtual IList<FlexAppDia> ProcessFilters(IList<FlexAppDia> flexAppDias)
        {
            var listOfProcessed = new List<FlexAppDia>();

            // i grows only when an entry is kept, so the number in the debug messages is how many
            // entries were kept before this one.
            var i = 0;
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

                listOfProcessed.Add(flexAppDia);
                ++i;
            }

            return listOfProcessed;
        }

        [Log]
        protected virtual void LogPackages(List<Package> packages)
        {
            packages.ForEach(_logManager.WriteDebug);
        }

        /// <summary>
        /// Only JIT status is used to order packages; see LogonDias for how the order is used.
        /// </summary>
        [Log]
        protected virtual List<Package> SortPackages(List<Package> packages)
        {
            return packages.OrderByDescending(x => x.UseJitCalcuated).ToList();
        }

        /// <summary>
        /// Each existing folder from FlexAppDiaTempOld is hidden and given the inheritable Users
        /// rule. _moduleErrorHandler.Handle wraps the whole loop for the FlexAppDIA module.
        /// </summary>
        [Log]
        protected virtual void HideOldRootMountDirs()
        {
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA,
                () =>
                {
                    var oldfolders = _appPaths.FlexAppDiaTempOld;

                    foreach (var folder in oldfolders)
                        if (Directory.Exists(folder))
                            HideAndSetDirectoryPermissions(folder);
                });
        }

        /// <summary>
        /// Hides the folder and sets its permissions only when this call creates it. A folder that
        /// already exists keeps its current attributes and ACL.
        /// </summary>
        [Log]
        protected virtual void CreateAndHideRootMountDir()
        {
            var mountRootDirectory = _appPaths.FlexAppDiaTemp;
            if (!Directory.Exists(mountRootDirectory))
            {
                _logManager.WriteDebug("creating mountRootDirectory=" + mountRootDirectory);
                Directory.CreateDirectory(mountRootDirectory);
                HideAndSetDirectoryPermissions(mountRootDirectory);
            }
        }

        /// <summary>
        /// Each loader writes its field and logs the value. Tuning is reloaded on every call, so
        /// setting changes take effect on the next logon or logoff.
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

        [Log]
        protected virtual void LoadIsMultiUserEnv()
        {
            // A machine counts as multi-user exactly when the Remote Desktop Services role is
            // installed. That choice turns on the package mutexes, user tokens and session lock.
            _isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug($"_isMultiUserEnv={_isMultiUserEnv}");
        }

        [Log]
        protected virtual void LoadClientServiceData()
        {
            _isClientServiceInstalled = _prouNetClientService.IsInstalled();
            // Both values feed HardReverse. The second also lets GetSessionLock turn the session
            // lock off even on a multi-user machine.
            _isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug($"_isClientServiceInstalled={_isClientServiceInstalled}");
            _logManager.WriteDebug($"_isUserSameAsClientService={_isUserSameAsClientService}");
        }

        [Log]
        protected virtual void LoadSessionId()
        {
            // The Windows session of this process. It is passed to CreateShadowVhd and JitPlayback
            // to scope their work to this session.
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

        /// <summary>
        /// Reads six tuning strings through TranslateTuning, where any key that is missing comes
        /// back as -9999. Values of -1 and above are kept. Smaller batch sizes become -1
        /// (sequential), smaller waits become 0, mount bulk becomes 10 and replay bulk becomes 0.
        /// For example, "batchsize=4;batchwait=500" for child creation gives size 4, wait 500 and
        /// waitafter 0.
        /// </summary>
        [Log]
        protected virtual void LoadPerformanceTuning()
        {
            string tuning;
            int junk;

            //create child vhd tuning
            tuning = _flexAppDiaSettings.DiaCreateChildTuning;
            // Child creation has no bulk mode, so its bulk value is parsed into junk and dropped.
            TranslateTuning(tuning, out junk, out _diaCreateChildBatchSize,
                out _diaCreateChildBatchWait, out _diaCreateChildWaitAfter);

            // The comparison is against -1, so -1 survives as the sequential setting for ForEach.
            // 0 also passes unchanged and means fully parallel.
            if (_diaCreateChildBatchSize < -1)
                _diaCreateChildBatchSize = -1;
            if (_diaCreateChildBatchWait < -1)
                _diaCreateChildBatchWait = 0;
            if (_diaCreateChildWaitAfter < -1)
                _diaCreateChildWaitAfter = 0;

            _logManager.WriteDebug("DiaCreateChildTuning=" + tuning);
            _logManager.WriteDebug($"batchsize={_diaCreateChildBatchSize}, batchwait={_diaCreateChildBatchWait}, waitafter={_diaCreateChildWaitAfter}");

            //mount vhd tuning
            tuning = _flexAppDiaSettings.DiaMountTuning;
            TranslateTuning(tuning, out _diaMountInBulk, out _diaMountBatchSize, out _diaMountBatchWait,
                out _diaMountWaitAfter);

            // A missing or too-small mount bulk value falls back to 10, which matches the
            // ten-per-command limit noted in MountChildVhdsInBulk.
            if (_diaMountInBulk < -1)
                _diaMountInBulk = 10;
            if (_diaMountBatchSize < -1)
                _diaMountBatchSize = -1;
            if (_diaMountBatchWait < -1)
                _diaMountBatchWait = 0;
            if (_diaMountWaitAfter < -1)
                _diaMountWaitAfter = 0;

            _logManager.WriteDebug("DiaMountTuning=" + tuning);
            _logManager.WriteDebug(
                $"bulk={_diaMountInBulk}, batchsize={_diaMountBatchSize}, batchwait={_diaMountBatchWait}, waitafter={_diaMountWaitAfter}");

            //replay vhd tuning
            tuning = _flexAppDiaSettings.DiaReplayTuning;
            TranslateTuning(tuning, out _diaReplayInBulk, out _diaReplayBatchSize, out _diaReplayBatchWait,
                out _diaReplayWaitAfter);

            // A missing replay bulk value falls back to 0. Because mount bulk defaults to 10, an
            // untuned system mounts in bulk and replays from subfolders.
            if (_diaReplayInBulk < -1)
                _diaReplayInBulk = 0;
            if (_diaReplayBatchSize < -1)
                _diaReplayBatchSize = -1;
            if (_diaReplayBatchWait < -1)
                _diaReplayBatchWait = 0;
            if (_diaReplayWaitAfter < -1)
                _diaReplayWaitAfter = 0;

            _logManager.WriteDebug("DiaReplayTuning=" + tuning);
            _logManager.WriteDebug(
                $"bulk={_diaReplayInBulk}, batchsize={_diaReplayBatchSize}, batchwait={_diaReplayBatchWait}, waitafter={_diaReplayWaitAfter}");

            //reverse tuning
            tuning = _flexAppDiaSettings.DiaReverseTuning;
            TranslateTuning(tuning, out junk, out _diaReverseBatchSize, out _diaReverseBatchWait,
                out _diaReverseWaitAfter);

            if (_diaReverseBatchSize < -1)
                _diaReverseBatchSize = -1;
            if (_diaReverseBatchWait < -1)
                _diaReverseBatchWait = 0;
            if (_diaReverseWaitAfter < -1)
                _diaReverseWaitAfter = 0;
            _logManager.WriteDebug("DiaReverseTuning=" + tuning);
            _logManager.WriteDebug($"batchsize={_diaReverseBatchSize}, batchwait={_diaReverseBatchWait}, waitafter={_diaReverseWaitAfter}");


            //logon tuning
            tuning = _flexAppDiaSettings.DiaLogonTuning;
            int junk2;
            // Logon tuning uses only batch size and batch wait. The bulk and wait-after values go
            // into junk variables that are never read.
            TranslateTuning(tuning, out junk, out _diaLogonBatchSize, out _diaLogonBatchWait, out junk2);

            if (_diaLogonBatchSize < -1)
                _diaLogonBatchSize = -1;
            if (_diaLogonBatchWait < -1)
                _diaLogonBatchWait = 0;
            _logManager.WriteDebug("DiaLogonTuning=" + tuning);
            _logManager.WriteDebug($"batchsize={_diaLogonBatchSize}, batchwait={_diaLogonBatchWait}");

            //logoff tuning
            tuning = _flexAppDiaSettings.DiaLogoffTuning;
            // Here the junk variables are swapped, with bulk into junk2 and waitafter into junk.
            // Neither is read.
            TranslateTuning(tuning, out junk2, out _diaLogoffBatchSize, out _diaLogoffBatchWait, out junk);

            if (_diaLogoffBatchSize < -1)
                _diaLogoffBatchSize = -1;
            if (_diaLogoffBatchWait < -1)
                _diaLogoffBatchWait = 0;
            _logManager.WriteDebug("DiaLogoffTuning=" + tuning);
            _logManager.WriteDebug($"batchsize={_diaLogoffBatchSize}, batchwait={_diaLogoffBatchWait}");
        }

        /// <summary>
        /// Builds one Package per FlexAppPackage across all entries, deriving every path from
        /// VhdPath and VhdName. For example, VhdPath \\srv\pkgs with VhdName App.vhdx gives
        /// App.package.xml and App.package.ico beside it. It also gives child-App.vhd and
        /// &lt;sid&gt;.token under the child folder named by the path hash. The VHD, xml and ico
        /// paths are each replaced by _secondaryPath.GetAccessibleFile before hashing, so the hash
        /// reflects the path actually chosen.
        /// </summary>
        [Log]
        protected virtual List<Package> GatherPackages(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            var packages = new List<Package>();

            var i = 0;
            // The current Windows account name is turned into its SID string. The token file is
            // named by the SID, so a user gets the same token name in every session.
            var identity = WindowsIdentity.GetCurrent().Name;
            var userSid = new NTAccount(identity).Translate(typeof (SecurityIdentifier)).ToString();

            foreach (var flexAppDia in flexAppDias)
            {
                foreach (var flexAppDiaspackage in flexAppDia.FlexAppPackages)
                {
                    // Nothing here checks that the files exist. Missing files show up later as
                    // download failures, failed child creation or JIT being turned off.
                    var package = new Package();
                    // Sets all of the paths to be used by the module
                    var packageFamily = Path.GetFileNameWithoutExtension(flexAppDiaspackage.FlexAppPackage.VhdName); // Sets what the packageFamily will end up being.
                    package.ParentVhdFile = _fileSystem.Path.Combine(flexAppDiaspackage.FlexAppPackage.VhdPath,
                        flexAppDiaspackage.FlexAppPackage.VhdName);
                    package.PackageXmlFile = _fileSystem.Path.Combine(flexAppDiaspackage.FlexAppPackage.VhdPath, packageFamily + ".package.xml");
                    package.PackageIcoFile = _fileSystem.Path.Combine(flexAppDiaspackage.FlexAppPackage.VhdPath, packageFamily + ".package.ico"); // this will be an app ico;
                    package.ParentVhdFile = _secondaryPath.GetAccessibleFile(package.ParentVhdFile, "ParentVhdFile");
                    package.PackageXmlFile = _secondaryPath.GetAccessibleFile(package.PackageXmlFile, "PackageXmlFile");
                    package.PackageIcoFile = _secondaryPath.GetAccessibleFile(package.PackageIcoFile, "PackageIcoFile");
                    package.ParentVhdFileNameMd5 = _hashManager.HashString(package.ParentVhdFile);
                    package.ChildVhdDir =
                        _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder, package.ParentVhdFileNameMd5);
                    package.ChildVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, "child-" + packageFamily + ".vhd");
                    package.UserTokenFile = _fileSystem.Path.Combine(package.ChildVhdDir, userSid + ".token");
                    package.LocalPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir, packageFamily + ".package.ico");
                    package.UseJitRaw = flexAppDiaspackage.UseJit;
                    package.UseJitCalcuated = false;
                    package.PackageXml = null;
                    package.UseCacheMode = flexAppDiaspackage.FlexAppPackage.UseCacheMode;
                    packages.Add(package);


                    package.ChildMountDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount,
                    package.ParentVhdFileNameMd5);
                    package.BulkMountDir =
                        _fileSystem.Path.Combine(_fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount,
                            iniFileNameAndPathHash), i.ToString());

                    package.PackageType = (PackageType)flexAppDiaspackage.FlexAppPackage.PackageType;

                }

                // i counts entries, not packages, so all packages of one entry share BulkMountDir
                // ...\<ini hash>\<i>. For example, two entries with three and two packages give
                // folders 0 and 1.
                i++;
            }

            return packages;
        }

        /// <summary>
        /// Used only for shortcut xml gathering. For a cloud VHD path, it reuses or downloads the
        /// xml into ChildVhdDir and points PackageXmlFile there. A failure leaves PackageXmlFile at
        /// the remote path and is logged as a warning, and the loop moves to the next package.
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
                        var packageFileLocal = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.Ordinal) + 1));
                        if (File.Exists(packageFileLocal))
                        {
                            _logManager.WriteDebug("GetCloudPackageXmls: file already exists locally; nothing to download from the cloud.");
                            package.PackageXmlFile = packageFileLocal;
                            continue;
                        }

                        package.PackageXmlFile = PathUtil.FixCloudPathIdentifier(package.PackageXmlFile);

                        // FixCloudPathIdentifier is applied to PackageXmlFile just before this
                        // call, so the download uses the fixed remote path. Afterwards the package
                        // points at the local copy even if nothing was found, since
                        // DownloadRemoteFile does not throw then.
                        DownloadRemoteFile(packageFileLocal, package.PackageXmlFile);
                        package.PackageXmlFile = packageFileLocal;
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"GetCloudPackageXmls: Error with {package.ParentVhdFile}: {ex.GetType().Name} {ex.Message}, will not gather cloud xml");
                }
            }
        }

        /// <summary>
        /// Makes cloud and cache-mode packages usable locally. It fetches the xml and ico into
        /// ChildVhdDir unless they are already there. It rewrites ParentVhdFile to a same-named
        /// local path inside ChildVhdDir, which is the local side of the shadow. It loads
        /// PackageXml and, when asked, registers the shadow. A package whose local xml is still
        /// missing keeps its rewritten paths but gets no shadow. Paths that are neither cloud nor
        /// cache mode are left alone.
        /// </summary>
        [Log(Args = true)]
        protected virtual void GetCloudPackages(List<Package> packages, bool createShadow = true)
        {
            foreach (var package in packages)
            {
                if (_fileSystem.Path.IsCloud(package.ParentVhdFile))
                {
                    _logManager.WriteDebug($"Cloud package type ({package.PackageType}) detected; vhd path : {package.ParentVhdFile}");
                    var packageFileLocal = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));
                    if (!File.Exists(packageFileLocal))
                        DownloadRemoteFile(packageFileLocal, package.PackageXmlFile);

                    var packageIcoFileLocal = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));
                    if (!File.Exists(packageIcoFileLocal))
                        DownloadRemoteFile(packageIcoFileLocal, package.PackageIcoFile);

                    // The remote VHD path is kept, with forward slashes, before ParentVhdFile is
                    // rewritten. It is the backing location the shadow will read from.
                    var backingVhd = package.ParentVhdFile.Replace("\\", "/");
                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = packageFileLocal;
                    package.PackageIcoFile = packageIcoFileLocal;

                    // Checking after the rewrite means a failed download skips deserialization and
                    // shadow creation for this package. The loop goes on with the next one.
                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning($"Could not locate a valid local PackageXml file ({package.PackageXmlFile})");
                        continue;
                    }

                    if (package.PackageXml == null)
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);

                    // Logoff passes false here, so only logon registers shadows.
                    // CleanupShadowedVhd removes them again.
                    if (createShadow)
                        CreateShadowForDisk(backingVhd, package);
                }
                else if (package.UseCacheMode)
                {
                    _logManager.WriteDebug($"Cache Mode detected; vhd path : {package.ParentVhdFile}");
                    var packageFileLocal = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));
                    // Cache mode turns off the secondary-path search, so only the configured xml
                    // and ico paths are tried.
                    if (!File.Exists(packageFileLocal))
                        DownloadRemoteFile(packageFileLocal, package.PackageXmlFile, false);


                    var packageIcoFileLocal = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));
                    if (!File.Exists(packageIcoFileLocal))
                        DownloadRemoteFile(packageIcoFileLocal, package.PackageIcoFile, false);


                    // The cache-mode backing path is kept exactly as configured, without slash
                    // normalisation, and is registered below with the "cifs" kind.
                    var backingVhd = package.ParentVhdFile;
                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", @"\").LastIndexOf(@"\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = packageFileLocal;
                    package.PackageIcoFile = packageIcoFileLocal;

                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning($"Could not locate a valid local PackageXml file [cache mode] ({package.PackageXmlFile})");
                        continue;
                    }

                    if (package.PackageXml == null)
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);

                    if (createShadow)
                    {
                        _logManager.WriteDebug($"Creating shadow for Cache Mode vhd : {package.ParentVhdFile}");
                        // Uses the CreateShadowVhd overload that takes a kind string rather than a
                        // DiskShadow. The original path is the backing and the local ParentVhdFile
                        // is the target. The xml modification date is passed along, so PackageXml
                        // must already be loaded here.
                        _brisatecContainerService.CreateShadowVhd("", "", "", "", backingVhd, "cifs",
                            package.ParentVhdFile, _sessionId, package.PackageXml.DateModified);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads from the primary path when it exists, overwriting any local file. Otherwise,
        /// when allowed, it tries each secondary path in turn and downloads the first one that
        /// exists. An Exists call that throws counts as not found. When nothing is found, no file
        /// is written and nothing is thrown, so callers check File.Exists afterwards.
        /// </summary>
        [Log(Args = true)]
        protected virtual void DownloadRemoteFile(string localFilePath, string filePathFromPackage, bool checkSecondaryLocation = true)
        {
            bool remoteFileExists = false;

            try
            {
                remoteFileExists = _fileSystem.File.Exists(filePathFromPackage);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + filePathFromPackage+ " failed: check credentials.");
            }

            _logManager.WriteDebug($"remoteFileExists : {remoteFileExists}");
            if (remoteFileExists)
            {
                _logManager.WriteDebug("File exists remotely: downloading now");
                _fileSystem.File.Download(filePathFromPackage, localFilePath, true);
            }
            else if (checkSecondaryLocation)
            {
                _logManager.WriteDebug("Target file " + filePathFromPackage + " not found.  Attempting secondary paths");

                var secondaryFilePaths = _secondaryPath.Get(filePathFromPackage);

                if (secondaryFilePaths != null && secondaryFilePaths.Count > 0)
                {
                    foreach (var secFilePath in secondaryFilePaths)
                    {
                        _logManager.WriteDebug("Attempting to find target file at secondary path " + secFilePath);
                        bool isFileFound = false;
                        try
                        {
                            isFileFound = _fileSystem.File.Exists(secFilePath);
                        }
                        catch
                        {
                            _logManager.WriteDebug("Calling Exists for " + secFilePath + " failed: check credentials.");
                        }
                        if (isFileFound)
                        {
                            _logManager.WriteDebug("Target file found at secondary path " + secFilePath);
                            _fileSystem.File.Download(secFilePath, localFilePath, true);
                            // Stops at the first secondary path that exists, so the order of
                            // _secondaryPath.Get decides which copy wins.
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

        /// <summary>
        /// Skips creation when a registered shadow already has the same local path and remote path.
        /// Without secondary paths it registers a single shadow for the primary. With them it
        /// builds a Composite shadow whose backing list puts existing copies first and the primary
        /// last when it is missing. The finished shadow is registered for the current session.
        /// </summary>
        [Log]
        protected virtual void CreateShadowForDisk(string remoteVhdPath, Package package)
        {
            string remotePath;
            bool shadowFound = false;

            var existingShadows = _brisatecContainerService.GetShadowedVhds();
            if (existingShadows.Count > 0)
            {

                // The path given to us will have all kinds of prefixes and might or might not have the extension.  

                var remoteProtocol = "";
                var remoteTarget = "";

                // Only the path part takes part in the match below; the parsed protocol and target
                // are not compared. The out variable remotePath is assigned only inside this
                // branch, and it is read only here.
                _fileSystem.Path.Parse(remoteVhdPath, out remoteProtocol, out remoteTarget, out remotePath);

                //find all fields to match. reason being, if we're getting a shadow operation thats the same local path but remote path is different then we need to map it. 
                if (existingShadows.Any(existingShadow => existingShadow.LocalPath == package.ParentVhdFile && existingShadow.RemotePath == remotePath))
                {
                    shadowFound = true;
                }
            }

            if (shadowFound)
            {
                _logManager.WriteDebug("Found existing shadow for " + package.ParentVhdFile + "; Will not create a new shadow.");
                return;
            }

            var allFilePaths = _secondaryPath.Get(remoteVhdPath);

            DiskShadow diskShadow;

            if (allFilePaths != null && allFilePaths.Count > 0)
            {
                _logManager.WriteDebug("Creating a list of secondary path information...");
                diskShadow = new DiskShadow()
                {
                    Kind = "Composite",
                    LocalPath = package.ParentVhdFile
                };

                var primaryFound = false;
                // The primary backing carries the local path. Secondary backings get an empty one,
                // since the Composite shadow object holds the local path itself.
                var primaryBacking = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
                var primaryExists = false;
                try
                {
                    primaryExists = _fileSystem.File.Exists(remoteVhdPath);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + remoteVhdPath + " failed: check credentials.");
                }
                if (primaryExists)
                {
                    _logManager.WriteDebug("Primary Backing exists at " + remoteVhdPath);
                    diskShadow.BackingList.Add(primaryBacking);
                    primaryFound = true;
                }

                // primaryAdded marks that position 0 is taken. The first existing secondary is
                // inserted at the front only while no primary is present. For example, with the
                // primary missing, S1 missing and S2 and S3 present, the list becomes [S2, S3,
                // primary]. With the primary present it becomes [primary, S2, S3].
                var primaryAdded = primaryFound;

                //Process secondary paths
                foreach (var path in allFilePaths)
                {
                    var diskShadowBacking = CreateDiskShadowData(path, string.Empty, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
                    _logManager.WriteDebug("Secondary path -" + path + " for " + package.ParentVhdFile  +" getting added...");

                    if (diskShadowBacking != null)
                    {
                        _logManager.WriteDebug("Shadow data successfully created for " + diskShadowBacking.RemotePath);
                        var secondaryExists = false;
                        try
                        {
                            secondaryExists = _fileSystem.File.Exists(path);
                        }
                        catch
                        {
                            _logManager.WriteDebug("Calling Exists for " + path + " failed: check credentials.");
                        }
                        if (secondaryExists)
                        {
                            if (!primaryAdded)
                            {
                                _logManager.WriteDebug("Adding Secondary backing (" + path + ") as first choice due to missing primary backing");
                                primaryAdded = true;
                                diskShadow.BackingList.Insert(0, diskShadowBacking);
                            }
                            else
                            {
                                diskShadow.BackingList.Add(diskShadowBacking);
                            }
                        }
                    }

                }

                //The primary backing was never added, add it last
                if (!primaryFound)
                    diskShadow.BackingList.Add(primaryBacking);
            }
            else
            {
                diskShadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
            }

            // Both branches end in the same registration call, either with a single shadow for the
            // primary or with the Composite one.
            _brisatecContainerService.CreateShadowVhd(diskShadow, _sessionId);
        }

        /// <summary>
        /// Splits the path into protocol, bucket and remote path, and records the region and the
        /// UTC ticks of the xml modification date. It then sets kind and credentials by provider.
        /// S3 gets "s3" with the AppCredentials keys for LwCloud or the configured S3 keys
        /// otherwise. Azure gets "azureBlob" with a connection string, Google gets "googlecloud",
        /// and non-cloud paths get "cifs". A cloud path that matches none of the providers keeps no
        /// kind.
        /// </summary>
        private DiskShadow CreateDiskShadowData(string pathToShadow, string localPath, DateTime lastModified, bool isLwCloud = false)
        {
            //parse path out
            string bucketName, protocol, remotePath;
            _fileSystem.Path.Parse(pathToShadow, out protocol, out bucketName, out remotePath);
            var region = _fileSystem.Directory.GetRegion(pathToShadow);

            var diskShadow = new DiskShadow
            {
                Region = region,
                RemotePath = remotePath,
                LocalPath = localPath,
                LastModifiedTicks = lastModified.ToUniversalTime().Ticks
            };

            //Set cred info based off of type
            if (_fileSystem.Path.IsS3(pathToShadow))
            {
                if (isLwCloud)
                {
                    diskShadow.AwsAccessKey = AppCredentials.AccessKey;
                    diskShadow.AwsSecretKey = AppCredentials.SecretKey;
                }
                else
                {
                    diskShadow.AwsAccessKey = _s3Credential.AccessKey;
                    diskShadow.AwsSecretKey = _s3Credential.SecretKey;
                }

                diskShadow.Kind = "s3";
                diskShadow.BucketName = bucketName;
            }
            else if (_fileSystem.Path.IsAzure(pathToShadow))
            {
                // Built in the standard Azure Storage connection-string layout over https from the
                // configured account name and key.
                diskShadow.AzureCredential = "DefaultEndpointsProtocol=https;AccountName=" + _azureCredential.AccountName + ";AccountKey=" + _azureCredential.AccountKey;
                diskShadow.Kind = "azureBlob";
                diskShadow.AzureBlobContainerName = bucketName;
            }
            else if (_fileSystem.Path.IsGoogle(pathToShadow))
            {
                // The credential JSON is sent as Base64 of its UTF-8 bytes, not as raw text.
                var googleCredentialJsonBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(_googleCredential.CredentialsJson));
                diskShadow.GoogleCredentialJson = googleCredentialJsonBase64;
                diskShadow.Kind = "googlecloud";
                diskShadow.BucketName = bucketName;
            }
            else if (!_fileSystem.Path.IsCloud(pathToShadow))
            {
                diskShadow.Kind = "cifs";
            }


            return diskShadow;
        }

        /// <summary>
        /// Decides JIT per package by checks in order, and the first failing check records its
        /// reason in UseJitDebugMessage. The checks are: JIT configured, xml file present, at logon
        /// an empty or missing mount folder, and the xml having at least one link. Any exception
        /// also sets JIT off with the error as the message, so a bad package never blocks the
        /// others.
        /// </summary>
        [Log]
        protected virtual void CalcuatePackagesUseJit(List<Package> packages, bool logon)
        {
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

                    // Only at logon: a mount folder with content means this package is already
                    // mounted, so it is replayed normally instead. At logoff the check is skipped
                    // so reversal takes the JIT route if JIT would apply.
                    if (logon && Directory.Exists(package.ChildMountDir))
                    {
                        bool isempty;
                        try
                        {
                            // A folder counts as empty only with no files and no subfolders. When
                            // listing throws, it counts as not empty, which turns JIT off.
                            isempty = Directory.GetFiles(package.ChildMountDir).Length == 0 &&
                                     Directory.GetDirectories(package.ChildMountDir).Length == 0;
                        }
                        catch
                        {
                            isempty = false;
                        }

                        if (!isempty)
                        {
                            //eat the exception because files that read "Install" or "Uninstall" error with directory not found but its there
                            package.UseJitDebugMessage =
                                "child mount directory is not empty, will not use jit";
                            package.UseJitCalcuated = false;
                            continue;
                        }
                    }

                    package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                    // This reload replaces any PackageXml set by GetCloudPackages, and
                    // ReplayPackage and ReversePackage pass its Links to the container service.
                    if (package.PackageXml.Links == null || package.PackageXml.Links.Count < 1)
                    {
                        package.UseJitDebugMessage = "package.xml contains no link data, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    package.UseJitCalcuated = true;
                }
                catch (Exception ex)
                {
                    var error =
                        $"CalcuatePackagesUseJit Error with {package.PackageXmlFile}: {ex.GetType().Name} {ex.Message}, will not use jit";
                    _logManager.WriteWarning(error);
                    package.UseJitDebugMessage = error;
                    package.UseJitCalcuated = false;
                }
            }
        }

        /// <summary>
        /// Works on its own fresh Package list, separate from the one LogonDias mounts. Cloud xml
        /// files are fetched into ChildVhdDir. An xml that fails to load is logged and left out, so
        /// the result can be shorter than the package list.
        /// </summary>
        [Log]
        protected virtual List<PackageXml> GatherPackageXmls(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            var workablePackages = GatherPackages(flexAppDias, iniFileNameAndPathHash);

            //Gather xml's which for cloud storage must be downloaded local.
            GetCloudPackageXmls(workablePackages);

            var packagexmls = new List<PackageXml>();
            foreach (var package in workablePackages)
            {
                try
                {
                    packagexmls.Add(PackageXmlSerializer.Deserialize(package.PackageXmlFile));
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning(
                        $"GatherPackageXmls Error with {package.PackageXmlFile}: {ex.GetType().Name} {ex.Message}, will not gather xml");
                }
            }

            return packagexmls;
        }

        /// <summary>
        /// For JIT packages it picks an icon and calls JitPlayback through Retry.Action. If that
        /// throws, JIT is turned off for the package and it falls back to mounting and replaying
        /// its folder, which works because MountChildVhd only mounts non-JIT packages. Non-JIT
        /// packages just replay their mount folder, which does nothing when the folder does not
        /// exist.
        /// </summary>
        [Log]
        protected virtual void ReplayPackage(Package package)
        {
            if (package.UseJitCalcuated)
            {
                var sessionid = _sessionId;
                // Without a session lock the call uses session -1 instead of this session's id.
                if (!GetSessionLock())
                    sessionid = -1;

                var iconpath = package.PackageIcoFile;
                var picofileExists = false;
                try
                {
                    picofileExists = _fileSystem.File.Exists(package.PackageIcoFile);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + package.PackageIcoFile + " failed: check credentials.");
                }

                // With the photon agent service present and an existing ico, the ico is copied to
                // LocalPackageIcoFile and that copy is used. The copy is skipped when the two
                // paths already match, compared without regard to case.
                if (_isPhotonAgentServiceInstalled && picofileExists)
                {
                    _logManager.WriteDebug("photonagent detected, determining whether or not to copy ico file local");
                    _logManager.WriteDebug("package.PackageIcoFile      : " + package.PackageIcoFile);
                    _logManager.WriteDebug("package.LocalPackageIcoFile : " + package.LocalPackageIcoFile);

                    if (package.PackageIcoFile != null && package.PackageIcoFile.Equals(package.LocalPackageIcoFile, StringComparison.OrdinalIgnoreCase))
                    {
                        _logManager.WriteDebug("photonagent detected, but ico file is already local, no need to copy");
                    }
                    else
                    {
                        _logManager.WriteDebug("photonagent detected, copying ico file local");
                        _fileSystem.File.Copy(package.PackageIcoFile, package.LocalPackageIcoFile, true);
                        iconpath = package.LocalPackageIcoFile;
                    }
                }

                // With no ico file, the path of the running executable is passed as the icon.
                if (!picofileExists)
                {
                    var exe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                    _logManager.WriteWarning($"could not find package ico file, passing default as {exe}");
                    iconpath = exe;
                }


                try
                {
                    // Random.Next(1, 2000) returns 1 to 1999. It is drawn once per call, so the
                    // value given to Retry.Action is between 4001 and 5999, the same for every
                    // attempt.
                    Framework.Common.Retry.Action(_logManager, 10, 4000 + new Random().Next(1, 2000), true, () => _brisatecContainerService.JitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir, package.ChildVhdFile, iconpath, sessionid));
                }
                catch
                {
                    //do not bubble, just fall back to regular replay
                    _logManager.WriteWarning("jitplayback threw an error, will attempt regular playback");
                    package.UseJitCalcuated = false;
                    // UseJitCalcuated is cleared first so MountChildVhd does not return early for
                    // a JIT package.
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
        /// JIT packages are first reversed through the container service. Only a WebException is
        /// swallowed there; any other exception goes to the caller, which in LogoffPackage is
        /// TryWarn. The mount folder is then reversed for every package, which does nothing when
        /// the folder is missing.
        /// </summary>
        [Log]
        protected virtual void ReversePackage(Package package)
        {
            if (package.UseJitCalcuated)
            {
                try
                {
                    _brisatecContainerService.ReverseJitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir,
                    package.ChildVhdFile, package.PackageIcoFile);
                }
                catch (System.Net.WebException exp)
                {
                    _logManager.WriteDebug("ReverseJitPlayback exception " + exp.GetType().Name + " " + exp.Message);
                }
            }

            ReverseDirectory(package.ChildMountDir);
        }

        /// <summary>
        /// Each distinct BulkMountDir is replayed once, covering every package mounted under it in
        /// one replay call, followed by the replay wait-after sleep.
        /// </summary>
        [Log]
        protected virtual void ReplayPackagesInBulkFromRoot(List<Package> packages)
        {
            //replays packages from root location, uses one command for the entire operation
            var mountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, mountDirs, ReplayDirectory);

            if (_diaReplayWaitAfter > 0)
                Thread.Sleep(_diaReplayWaitAfter);
        }

        /// <summary>
        /// Expands each distinct BulkMountDir into its subfolders through GetMountDirs and replays
        /// each subfolder on its own, using the replay batch settings.
        /// </summary>
        [Log]
        protected virtual void ReplayPackagesInBulkFromSubDir(List<Package> packages)
        {
            //replays packages from sub directory, appsense special sauce, sometimes it works better
            var mountDirs =
                packages.Select(x => x.BulkMountDir).Distinct().ToList()
                    .SelectMany(GetMountDirs).ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, mountDirs, ReplayDirectory);

            if (_diaReplayWaitAfter > 0)
                Thread.Sleep(_diaReplayWaitAfter);
        }

        /// <summary>
        /// Uses the subfolder expansion from GetMountDirs. Bulk folders that do not exist, as after
        /// per-package mounting, expand to nothing. For those packages the per-package
        /// ReversePackage in LogoffPackage does the work.
        /// </summary>
        [Log]
        protected virtual void ReversePackagesInBulk(List<Package> packages)
        {
            //reverse only has from sub dir behavior



            //this doesnt have to be from subdir but it doesnt work as reliably as desired, plus it doesnt support the unlock date cache vhd idea so the easiest option is just to copy subdir behavior
            //replay always has to be from root, but reverse can be root to but wont support some features of diasnap ui
            var mountDirs =
                packages.Select(x => x.BulkMountDir).Distinct().ToList()
                    .SelectMany(GetMountDirs).ToList();
            ForEach(_diaReverseBatchSize, _diaReverseBatchWait, mountDirs, ReverseDirectory);

            if (_diaReverseWaitAfter > 0)
                Thread.Sleep(_diaReverseWaitAfter);
        }

        /// <summary>
        /// Replay is started asynchronously, and the session-lock flag decides whether it is tied
        /// to this session. A missing folder is logged and skipped rather than treated as an error.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ReplayDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                _logManager.WriteDebug("dir does not exist, will not replay");
                return;
            }

            _playerExeCommand.ReplayAsync(dir, GetSessionLock());
        }

        /// <summary>
        /// Reverse runs with a fixed true argument. Its exceptions are logged as warnings through
        /// TryWarn, so bulk and per-package reversal continue past a failing folder.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ReverseDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                _logManager.WriteDebug("dir does not exist, will not reverse");
                return;
            }

            TryWarn(() => _playerExeCommand.Reverse(dir, true));
        }

        /// <summary>
        /// Runs only on a real logoff on a single-user machine. Without the client service, only
        /// the container service is restarted. With the client service running as this same user,
        /// nothing is restarted. Otherwise both the client service and the container service are
        /// restarted.
        /// </summary>
        [Log]
        protected virtual void HardReverse(bool realLogoff)
        {
            _logManager.WriteDebug($"realLogoff                 : {realLogoff}");
            _logManager.WriteDebug($"_isMultiUserEnv            : {_isMultiUserEnv}");
            _logManager.WriteDebug($"_isClientServiceInstalled  : {_isClientServiceInstalled}");
            _logManager.WriteDebug($"_isUserSameAsClientService : {_isUserSameAsClientService}");

            if (!realLogoff)
            {
                _logManager.WriteDebug("realLogoff == false, skipping");
                return;
            }

            if (_isMultiUserEnv)
            {
                _logManager.WriteDebug("_isMultiUserEnv == true, skipping");
                return;
            }


            if (!_isClientServiceInstalled)
            {
                _logManager.WriteDebug("_isClientServiceInstalled == false, restarting container service");
                _prouNetCmdService.RestartContainerService();
                return;
            }

            if (_isUserSameAsClientService)
            {
                _logManager.WriteDebug("_isUserSameAsClientService == true, skipping");
                return;
            }

            _logManager.WriteDebug("_isUserSameAsClientService == false, restarting prou client service and container service");
            _prouNetCmdService.RestartClientAndContainerServices();
        }

        /// <summary>
        /// Returns the visible subfolders of a bulk folder. Hidden folders and any folder whose
        /// path contains the !!!!! marker are skipped. A folder matching the fixed marker name is
        /// replaced by its parent, so replay starts one level up. An empty list is returned when
        /// the bulk folder is missing.
        /// </summary>
        [Log]
        protected virtual List<string> GetMountDirs(string bulkMountDir)
        {
            //sub dir behavior supports the prounobulk registry key, if it exists the same package blob can be mounted/installed to multiple locations on disk
            //it was discovered during feature testing that in these test scenarios the package blob creates a subdir in the bulkmountdir location when replayed from root
            //to solve for this consistentantly we just exclude the !!!!! dir, and then go one level lower

            var list = new List<string>();
            if (!Directory.Exists(bulkMountDir))
                return list;

            foreach (var folder in Directory.GetDirectories(bulkMountDir))
            {
                if ((new DirectoryInfo(folder).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    _logManager.WriteDebug($"skipping folder, folder is hidden.  folder = {folder}");
                    continue;
                }

                if (folder.Contains("!!!!!"))
                {
                    _logManager.WriteDebug($"skipping folder, folder contains !!!!!.  folder = {folder}");
                    continue;
                }

                // The marker name is matched as a literal substring of the full path, and the
                // parent added is the bulk folder itself.
                if (folder.Contains("2015-03-04UTC14-53-50-797-appdir-1"))
                {
                    list.Add(Directory.GetParent(folder).FullName);
                    continue;
                }

                list.Add(folder);
            }

            // Several marker folders in one bulk folder would each add the same parent, so
            // Distinct collapses them into one entry.
            list = list.Distinct().ToList();

            return list;
        }

        /// <summary>
        /// True only on a multi-user machine where the user is not the client-service account. For
        /// example, a multi-user machine with the same user gives false, and a single-user machine
        /// always gives false.
        /// </summary>
        private bool GetSessionLock()
        {
            var flag = _isMultiUserEnv;
            if (_isUserSameAsClientService) flag = false;
            return flag;
        }

        /// <summary>
        /// Does nothing when the mount folder already exists or the package is JIT; the folder test
        /// comes first. Otherwise it creates the folder and mounts the child VHD into it through
        /// Retry.Action, passing an unmount of the same file as the second delegate.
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
                Directory.CreateDirectory(package.ChildMountDir);

            Framework.Common.Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                () => _vhdExeCommand.Mount(package.ChildVhdFile, package.ChildMountDir),
                () => _vhdExeCommand.Unmount(package.ChildVhdFile));
        }

        /// <summary>
        /// Keyed on the child VHD file, not the mount folder. When the file is gone, the mount
        /// folder is also left in place. After unmounting, the folder is deleted with retries and
        /// without throwing.
        /// </summary>
        [Log]
        protected virtual void UnmountChildVhd(Package package)
        {
            if (!File.Exists(package.ChildVhdFile))
            {
                _logManager.WriteDebug("child vhd file does not exist, will not unmount");
                return;
            }

            _vhdExeCommand.Unmount(package.ChildVhdFile);
            TryDelete(package.ChildMountDir, false);
        }

        /// <summary>
        /// Groups packages by BulkMountDir and empties each folder, then mounts up to
        /// _diaMountInBulk child VHDs per command. For example, 12 packages with bulk 10 give
        /// commands of 10 and 2. A batch whose retries all fail is logged and all its packages are
        /// left out of the result. The other batches continue.
        /// </summary>
        [Log]
        protected virtual List<Package> MountChildVhdsInBulk(List<Package> packages)
        {
            //cant mount more than 10 vhds in one command
            var goodpackages = new List<Package>();
            var packagesByBulkMountDir = packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList());
            foreach (var entry in packagesByBulkMountDir)
            {
                var bulkMountDir = entry.Key;
                var bulkMountPackages = entry.Value;

                // Deleting with contents first means stale mounts from an earlier run cannot mix
                // with this run's bulk mount.
                if (Directory.Exists(bulkMountDir))
                    Directory.Delete(bulkMountDir, true);

                Directory.CreateDirectory(bulkMountDir);

                foreach (var batch in Batch(bulkMountPackages, _diaMountInBulk))
                {
                    try
                    {
                        Framework.Common.Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                            () => _vhdExeCommand.Mount(batch.Select(x => x.ChildVhdFile).ToList(), bulkMountDir),
                            () =>
                            {
                                foreach (var package in batch)
                                    _vhdExeCommand.Unmount(package.ChildVhdFile);
                            });
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteWarning(
                            $"MountChildVhdsInBulk {bulkMountDir} {ex.GetType().Name} {ex.Message}");
                        continue;
                    }
                    goodpackages.AddRange(batch);
                }
            }

            if (_diaMountWaitAfter > 0)
                Thread.Sleep(_diaMountWaitAfter);

            return goodpackages;
        }

        /// <summary>
        /// Mounts each package into its own folder using the mount batch settings. A failure is
        /// logged and that package is dropped from the result.
        /// </summary>
        [Log]
        protected virtual List<Package> MountChildVhds(List<Package> packages)
        {
            var successfulPackages = new List<Package>();
            ForEach(_diaMountBatchSize, _diaMountBatchWait, packages,
                package =>
                {
                    try
                    {
                        MountChildVhd(package);
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteWarning(
                            $"MountChildVhds {package.ParentVhdFile} {ex.GetType().Name} {ex.Message}");
                        return;
                    }

                    // ForEach may run this body on several threads at once, so adding to the
                    // shared list is locked. With parallel settings the result order can differ
                    // from the input order.
                    lock (successfulPackages)
                        successfulPackages.Add(package);
                });

            if (_diaMountWaitAfter > 0)
                Thread.Sleep(_diaMountWaitAfter);

            return successfulPackages;
        }

        /// <summary>
        /// Several packages share one bulk folder, so Distinct removes each folder only once.
        /// Failed deletes are logged as warnings and not thrown.
        /// </summary>
        [Log]
        protected virtual void DeleteBulkMountDirs(List<Package> packages)
        {
            foreach (var bulkMountDir in packages.Select(x => x.BulkMountDir).Distinct().ToList())
            {
                if (Directory.Exists(bulkMountDir))
                    TryDelete(bulkMountDir, false);
            }
        }

        /// <summary>
        /// An existing child VHD is reused, which lets a second logon or a retry keep earlier
        /// state. Otherwise the folder is created and the child is made from the parent through
        /// Retry.Action. A missing file afterwards raises FileNotFoundException, which
        /// CreateChildVhds and LogonPackage catch and log.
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
                Directory.CreateDirectory(package.ChildVhdDir);

            Framework.Common.Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                () => _vhdExeCommand.CreateChild(package.ParentVhdFile, package.ChildVhdFile));

            //sanity check file
            if (!File.Exists(package.ChildVhdFile))
                throw new FileNotFoundException("CreateChildVhd " + package.ChildVhdFile);
        }

        /// <summary>
        /// Removes the whole ChildVhdDir, including the child VHD, user tokens, and the local xml
        /// and ico copies. On multi-user machines LogoffPackage only gets here once no user token
        /// remains.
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
        /// Creates child VHDs with the create-child batch settings. Only packages whose creation
        /// did not throw are returned, and the create wait-after sleep follows.
        /// </summary>
        [Log]
        protected virtual List<Package> CreateChildVhds(List<Package> packages)
        {
            var successfulPackages = new List<Package>();
            ForEach(_diaCreateChildBatchSize, _diaCreateChildBatchWait, packages, package =>
            {
                try
                {
                    CreateChildVhd(package);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning(
                        $"CreateChildVhds {package.ParentVhdFile} {ex.GetType().Name} {ex.Message}");
                    return;
                }

                lock (successfulPackages)
                    successfulPackages.Add(package);
            });

            if (_diaCreateChildWaitAfter > 0)
                Thread.Sleep(_diaCreateChildWaitAfter);

            return successfulPackages;
        }

        /// <summary>
        /// Counts top-level *.token files, one per user SID that still has the package. A missing
        /// folder returns 0, so teardown goes ahead.
        /// </summary>
        [Log]
        protected virtual int CountUserTokens(Package package)
        {
            if (!Directory.Exists(package.ChildVhdDir))
            {
                _logManager.WriteDebug("child vhd dir does not exist, so usage is 0");
                return 0;
            }

            return Directory.GetFiles(package.ChildVhdDir, "*.token", SearchOption.TopDirectoryOnly).Length;
        }

        /// <summary>
        /// The token is an empty file, and only its presence counts. Deleting any old one first
        /// makes the write start from a fresh file.
        /// </summary>
        [Log]
        protected virtual void WriteUserToken(Package package)
        {
            if (File.Exists(package.UserTokenFile))
                File.Delete(package.UserTokenFile);

            File.WriteAllText(package.UserTokenFile, "");
        }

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
        /// Runs the action under a global named mutex; the Global\ prefix makes the name shared
        /// across Windows sessions. The wait is 900000 ms, 15 minutes. A TimeoutException is logged
        /// and not rethrown, while other exceptions reach the caller.
        /// </summary>
        [Log]
        protected virtual void LockPackage(Package package, Action action)
        {
            var mutexName = "Global\\flexappdia-" + package.ParentVhdFileNameMd5;
            var mutexLockTimeout = 900000; //15 minutes

            try
            {
                MutexUtil.MutexLock(mutexName, mutexLockTimeout, _logManager, action);
            }
            catch (TimeoutException ex)
            {
                _logManager.WriteError(ex);
            }
        }

        /// <summary>
        /// Copies the ini file, when it exists, to %TEMP%\ProfileUnity\&lt;new GUID&gt;.ini. It
        /// then starts the client exe without waiting, with arguments that select logon, FlexAppDIA
        /// and async mode and pass the current filter results. The spawned process then enters the
        /// AsyncModule branch of Logon. When no ini exists, /Ini names a file that was never
        /// written.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void LaunchModuleInSeparateAsyncProcess()
        {
            var uniqueTempDir = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");
            if (!Directory.Exists(uniqueTempDir))
                Directory.CreateDirectory(uniqueTempDir);

            var uniqueIni = Path.Combine(uniqueTempDir, Guid.NewGuid() + ".ini");
            var iniExists = false;
            try
            {
                iniExists = _fileSystem.File.Exists(_settingsManager.Ini);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + _settingsManager.Ini + " failed: check credentials.");
            }
            if (iniExists)
                _fileSystem.File.Download(_settingsManager.Ini, uniqueIni, true);

            var exe = _appPaths.ProfileUnityNetClientExe;
            var args = "/LogPerModule False " +
                       "/Mode Logon " +
                       "/Module FlexAppDIA " +
                       "/AsyncModule True " +
                       "/FilterResults " + _settingsManager.FilterResults + " " +
                       "/Ini \"" + uniqueIni + "\"";

            _logManager.WriteDebug("exe  : " + exe);
            _logManager.WriteDebug("args : " + args);
            _commandLineManager.RunAsync(exe, args);
        }

        /// <summary>
        /// Sets the hidden attribute only when it is missing, then adds an Allow rule giving the
        /// Users group full control. The rule uses ObjectInherit, ContainerInherit and InheritOnly,
        /// so it applies to the files and subfolders created inside, not to the folder itself.
        /// </summary>
        [Log(Args = true)]
        protected virtual void HideAndSetDirectoryPermissions(string directory)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            var dirInfo = new DirectoryInfo(directory);

            if ((dirInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                _logManager.WriteDebug("hiding directory");
                dirInfo.Attributes |= FileAttributes.Hidden;
            }

            _logManager.WriteDebug("setting directory permissions");
            var dSecurity = dirInfo.GetAccessControl();
            var builtinUsersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            dSecurity.AddAccessRule(
                new FileSystemAccessRule(builtinUsersSid, FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.InheritOnly, AccessControlType.Allow));
            dirInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Deletes the folder with its contents through Retry.Action, then checks again. A folder
        /// that survives is logged as a warning, and an exception is thrown only when throwError is
        /// true. Every call in this class passes false.
        /// </summary>
        [Log(Args = true)]
        protected virtual void TryDelete(string directory, bool throwError)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            Framework.Common.Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, false,
                () =>
                {
                    if (Directory.Exists(directory))
                        Directory.Delete(directory, true);
                });

            if (Directory.Exists(directory))
            {
                _logManager.WriteWarning("unable to delete dir max tries exceeded");
                if (throwError)
                    throw new Exception($"unable to delete directory {directory}");
            }
        }

        /// <summary>
        /// Discards any exception without logging, unlike TryWarn, which records it as a warning.
        /// </summary>
        private void TryEat(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch
            {
                //do not bubble error
            }
        }

        /// <summary>
        /// Logs the exception type and message as a warning and carries on. This lets teardown
        /// steps and directory reversal keep going after one of them fails.
        /// </summary>
        private void TryWarn(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning(ex.GetType().Name + " " + ex.Message);
            }
        }

        /// <summary>
        /// Walks configuration, applicationSettings, JitCut.Properties.Settings, then the setting
        /// named Validate, and writes "True" or "False" into its value. A missing element makes
        /// First throw. That exception is caught and logged, and the file is left unsaved.
        /// </summary>
        [Log(Args = true)]
        protected virtual void SetJitCutConfig(string file, bool validate)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            try
            {
                var doc = XDocument.Load(file);
                var xelement = doc.Descendants("configuration").First()
                    .Descendants("applicationSettings")
                    .First().Descendants("JitCut.Properties.Settings")
                    .First().Descendants("setting")
                    .First(x =>
                    {
                        var name = x.Attribute("name");
                        return name != null && name.Value == "Validate";
                    }).Descendants("value").First();

                if (xelement != null)
                    xelement.Value = validate.ToString();

                doc.Save(file);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("a problem occured setting the jitcutconfig file=" + file);
                _logManager.WriteWarning(ex);
            }
        }

        //1,2,3,4,5,6,7,8,9,10,11,12
        //1,2,3,4,5,6,7,8,9,10
        //11,12
        private static List<List<T>> Batch<T>(IEnumerable<T> source, Int32 size)
        {
            // Groups items by index divided by size. For example, five items with size 2 get
            // groups 0,0,1,1,2, giving [a,b], [c,d] and [e]. Callers only pass a size above zero:
            // ForEach checks this, and MountChildVhdsInBulk is only reached with a bulk value
            // above 1.
            return source
                .Select((item, inx) => new {item, inx})
                .GroupBy(x => x.inx / size)
                .Select(g => g.Select(x => x.item).ToList())
                .ToList();
        }

        /// <summary>
        /// Negative batch size runs the items in order on the calling thread. 0 runs all of them
        /// through one Parallel.ForEach. A positive size runs each batch in parallel, then sleeps
        /// batchwait, including after the last batch. In the parallel modes, exceptions from the
        /// body come back wrapped in an AggregateException.
        /// </summary>
        private void ForEach<TSource>(int batchsize, int batchwait, IEnumerable<TSource> source, Action<TSource> body)
        {
            if (batchsize < 0)
            {
                foreach (var item in source)
                    body.Invoke(item);
                return;
            }

            if (batchsize == 0)
            {
                Parallel.ForEach(source, body);
                return;
            }

            foreach (var batch in Batch(source, batchsize))
            {
                Parallel.ForEach(batch, body);

                if (batchwait > 0)
                    Thread.Sleep(batchwait);
            }
        }

        /// <summary>
        /// Every output starts at -9999, the value LoadPerformanceTuning replaces with its
        /// defaults. The string is lowercased and split on semicolons. Each key=integer pair sets
        /// its output, and a later duplicate wins. Unknown keys and values that do not parse are
        /// ignored. For example, "Bulk=5;BatchSize=2;x" gives bulk 5 and batchsize 2, with
        /// batchwait and waitafter left at -9999.
        /// </summary>
        private void TranslateTuning(string tuning, out int bulk, out int batchsize, out int batchwait,
            out int waitafter)
        {
            bulk = -9999;
            batchsize = -9999;
            batchwait = -9999;
            waitafter = -9999;

            try
            {
                if (string.IsNullOrEmpty(tuning))
                    return;

                tuning = tuning.ToLowerInvariant();

                var entries = tuning.Split(new [] {";"}, StringSplitOptions.RemoveEmptyEntries);
                if (entries.Length == 0)
                    return;

                int num;
                foreach (var next in entries)
                {
                    if (next.StartsWith("bulk="))
                    {
                        if (int.TryParse(next.Replace("bulk=", ""), out num))
                            bulk = num;
                    }
                    else if (next.StartsWith("batchsize="))
                    {
                        if (int.TryParse(next.Replace("batchsize=", ""), out num))
                            batchsize = num;
                    }
                    else if (next.StartsWith("batchwait="))
                    {
                        if (int.TryParse(next.Replace("batchwait=", ""), out num))
                            batchwait = num;
                    }
                    else if (next.StartsWith("waitafter="))
                    {
                        if (int.TryParse(next.Replace("waitafter=", ""), out num))
                            waitafter = num;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
