/*
 * Attaches and detaches application disk packages for one user session at logon and logoff. Logon
 * and Logoff both run InitialPackageWork, which loads machine state and tuning into fields,
 * filters the DIA list, and turns each package entry into a Package with its remote, local, child
 * and mount paths. For cloud or cache-mode packages it also pulls the XML and icon files into a
 * per-package child folder. Logon then builds shadows and child disks, mounts them one at a time
 * or in bulk, and replays their contents or starts JIT playback; Logoff reverses, unmounts and
 * deletes them. The batch, wait and bulk fields parsed by LoadPerformanceTuning drive every
 * ForEach fan-out. On multi-user hosts each package's work runs under a cross-session mutex, and
 * per-user token files count who still uses a shared child disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Files;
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
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Google;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class FlexAppDiaModuleLatest : IFlexAppDiaModuleLatest
    {
        #region [ fields ]

        /// <summary>
        /// Attempt count shared by the Retry.Action calls for child creation, single mounts and
        /// directory deletion; the bulk mount path passes its own literal 5 instead.
        /// </summary>
        private const int MaxTries = 5;
        /// <summary>
        /// Delay in milliseconds handed to Retry.Action together with MaxTries.
        /// </summary>
        private const int SleepBetweenTriesInMs = 5000;
        private readonly IAppPaths _appPaths;
        private readonly AzureCredential _azureCredential;
        private readonly AzureConfiguration _azureConfiguration;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly ICloudFileSystem _fileSystem;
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
        private readonly IVhdExeCommandV3 _vhdExeCommandV3;
        private readonly ISecondaryPath _secondaryPath;
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// The _diaCreateChild values come from DiaCreateChildTuning through LoadPerformanceTuning.
        /// The batch size picks sequential (-1), fully parallel (0) or batched creation in ForEach.
        /// The batch wait is the sleep between batches, and the wait-after is one sleep once every
        /// child has been attempted.
        /// </summary>
        private int _diaCreateChildBatchSize;
        private int _diaCreateChildBatchWait;
        private int _diaCreateChildWaitAfter;

        /// <summary>
        /// Per-child creation times in milliseconds, keyed by child disk path. CreateChildVhd fills
        /// this under a lock because ForEach may run it on several threads, and LogonReport prints
        /// it.
        /// </summary>
        private List<Tuple<string, float>> _createChildTimes = new List<Tuple<string, float>>();
        private int _diaLogoffBatchSize;
        private int _diaLogoffBatchWait;
        private int _diaLogonBatchSize;
        private int _diaLogonBatchWait;
        private int _diaMountBatchSize;
        private int _diaMountBatchWait;
        /// <summary>
        /// A value above 1 switches LogonPackagesInBulk to MountChildVhdsInBulk, and it is also the
        /// number of child disks per mount call. When DiaMountTuning gives no usable value,
        /// LoadPerformanceTuning sets 10, so bulk mounting is on by default.
        /// </summary>
        private int _diaMountInBulk;
        private int _diaMountWaitAfter;
        /// <summary>
        /// Mount durations in milliseconds. Single mounts are keyed by the parent disk file name,
        /// bulk mounts by "bulk : " plus the bulk directory.
        /// </summary>
        private List<Tuple<string, float>> _mountTimes = new List<Tuple<string, float>>();
        private int _diaReplayBatchSize;
        private int _diaReplayBatchWait;
        /// <summary>
        /// A value of exactly 1 replays each bulk mount directory as a whole; any other value
        /// replays its visible subdirectories one by one.
        /// </summary>
        private int _diaReplayInBulk;
        private int _diaReplayWaitAfter;
        /// <summary>
        /// Replay call durations keyed by the replayed directory; written under a lock in
        /// ReplayDirectory.
        /// </summary>
        private List<Tuple<string, float>> _replayTimes = new List<Tuple<string, float>>();
        private int _diaReverseBatchSize;
        private int _diaReverseBatchWait;
        private int _diaReverseWaitAfter;
        private bool _isClientServiceInstalled;
        private bool _isContainerServiceRunning;
        /// <summary>
        /// True when the Remote Desktop Services role is installed. It turns on package locking,
        /// user tokens and session locks, and it turns off the prelogon teardown and HardReverse.
        /// </summary>
        private bool _isMultiUserEnv;
        private bool _isPhotonAgentServiceInstalled;
        /// <summary>
        /// When true, GetSessionLock returns false and HardReverse skips the service restart.
        /// </summary>
        private bool _isUserSameAsClientService;
        /// <summary>
        /// Duration of the whole LogonDias call in milliseconds, printed by LogonReport.
        /// </summary>
        private float _logonDiasTime;
        /// <summary>
        /// Stays -1 until LoadSessionId stores the current process's session id. It is passed to
        /// shadow creation and JIT playback.
        /// </summary>
        private int _sessionId = -1;
        #endregion

        #region [ constructors ]

        public FlexAppDiaModuleLatest(ILogManager logManager, ICloudFileSystem fileSystem, IFilterModule filterModule,
            IVhdExeCommand vhdExeCommand, IVhdExeCommandV3 vhdExeCommandV3, IPlayerExeCommand playerExeCommand,
            IComputerInfo computerInfo, ISettingsManager settingsManager, IModuleErrorHandler moduleErrorHandler, ICommandLineManager commandLineManager, IAppPaths appPaths,
            IBrisatecContainerService brisatecContainerService, IHashManager hashManager, IProuNetClientService prouNetClientService,
            IFlexAppDiaShortcutManager flexAppDiaShortcutManager, IShortcutCleanupExe shortcutCleanupExe, IFlexAppDiaSettings flexAppDiaSettings,
            IPhotonAgentService photonAgentService, S3Credential s3Credential, S3Configuration s3Configuration, AzureCredential azureCredential, AzureConfiguration azureConfiguration, GoogleCredential googleCredential, IProuNetCmdService prouNetCmdService, ISecondaryPath secondaryPath, IRegistryManager registryManager)
        {
            // Only stores the injected services; the machine, tuning and timing fields keep their
            // defaults until LoadMachineData runs inside InitialPackageWork.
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
            _azureConfiguration = azureConfiguration;
            _googleCredential = googleCredential;
            _prouNetCmdService = prouNetCmdService;
            _secondaryPath = secondaryPath;
            _registryManager = registryManager;
        }

        #endregion

        #region [ enums ]

        /// <summary>
        /// Flag values combined with bitwise OR and passed to SHEmptyRecycleBin by EmptyRecycleBin.
        /// </summary>
        [Flags]
        private enum RecycleFlag
        {
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000001,
            SHERB_NOSOUND = 0x00000004
        }

        #endregion

        #region [ external methods ]

        /// <summary>
        /// Removes any contents from the recycle bin of the current user.
        /// </summary>
        /// <param name="hwnd">Parent window</param>
        /// <param name="pszRootPath">null may be used to empty all recycle bins (local and network) regardless of drive.</param>
        /// <param name="dwFlags"></param>
        [DllImport("Shell32.dll")]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlag dwFlags);

        #endregion

        #region [ internal classes ]

        /// <summary>
        /// A class that holds the data required to process a package.
        /// </summary>
        internal class Package
        {
            /// <summary>
            /// Gets or sets a value indicating if the FlexAppPackages is using cache mode.
            /// </summary>
            /// <value>
            /// A boolean indicating if cache mode is being used.
            /// </value>
            public bool UseCacheMode { get; set; }

            /// <summary>
            /// Gets or sets the path to the remote VHD file. This is where the VHD file actually lives.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the remote path of the VHD file.
            /// </value>
            public string RemoteParentVhdFile { get; set; }

            /// <summary>
            /// Gets or sets the path to the VHD file. This is where the shadow copy of the VHD file lives.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the plan-old, normal VHD file. Usually in the temporary directory.
            /// </value>
            public string ParentVhdFile { get; set; }

            /// <summary>
            /// Gets or sets a hash of the VHD file.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the hash of <see cref="ParentVhdFile"/>
            /// </value>
            public string ParentVhdFileNameMd5 { get; set; }

            /// <summary>
            /// Gets or sets the path to the PackageXml file.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the package XML file.
            /// </value>
            public string PackageXmlFile { get; set; }

            /// <summary>
            /// Gets or sets the path to the Package icon file.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the package icon file.
            /// </value>
            /// 
            public string PackageIcoFile { get; set; }

            /// <summary>
            /// Gets or sets the path to the child mount directory.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the child mount directory.
            /// </value>
            public string ChildMountDir { get; set; }

            /// <summary>
            /// Gets or sets the path to the bulk mount directory.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the bulk mount directory.
            /// </value>
            public string BulkMountDir { get; set; }

            /// <summary>
            /// Gets or sets the path to the File Token.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the user token file.
            /// </value>
            public string UserTokenFile { get; set; }

            /// <summary>
            /// Gets or sets the path to the Local Package Icon File.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the local package icon file.
            /// </value>
            public string LocalPackageIcoFile { get; set; }

            /// <summary>
            /// Gets or sets the path to the Child VHD Directory.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the child VHD directory.
            /// </value>
            public string ChildVhdDir { get; set; }

            /// <summary>
            /// Gets or sets the path to the child VHD file.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the path of the child VHD file.
            /// </value>
            public string ChildVhdFile { get; set; }

            /// <summary>
            /// Gets or sets the Is package already installed.
            /// </summary>
            /// <value>
            /// A <c>boolean</c> indicating whether the package is already installed/mounted.
            /// </value>
            public bool IsPackageAlreadyInstalled { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the VHD should use JIT processes.
            /// </summary>
            /// <value>
            /// A <c>boolean</c> indicating whether the package should, in theory, use JIT processes.
            /// </value>
            public bool UseJitRaw { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the VHD should really use JIT processes.
            /// </summary>
            /// <value>
            /// A <c>boolean</c> indicating whether the package really should use JIT processes.
            /// </value>
            public bool UseJitCalcuated { get; set; }

            /// <summary>
            /// The debug message used when the VHD will not use JIT processes.
            /// </summary>
            /// <value>
            /// A <c>string</c> containing the JIT debug message
            /// </value>
            public string UseJitDebugMessage { get; set; }

            /// <summary>
            /// Gets or sets the package XML.
            /// </summary>
            /// <value>
            /// A <see cref="PackageXml"/> containing our current PackageXml values
            /// </value>
            public PackageXml PackageXml { get; set; }

            /// <summary>
            /// Gets or sets the Package type.
            /// </summary>
            /// <value>
            /// A <see cref="PackageType"/> containing our current PackageType, as determined by the Package.xml
            /// </value>
            public PackageType PackageType { get; set; }
        }

        #endregion

        #region [ methods public void ]

        /// <summary>
        /// Processes the Vhd Dias during logon
        /// </summary>
        /// <param name="flexAppDias">A <c>List</c> of DIAS to process</param>
        /// <param name="iniName">An <c>string</c> containing the ini name</param>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniName)
        {
            // Package work runs only when at least one DIA passes its filter. The shortcut cleanup
            // at the end runs either way, unless _photonAgentService reports being installed.
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                // Real processing happens only in an async run. Otherwise the else branch
                // relaunches the client executable with /AsyncModule True, and this call goes on
                // without touching any package.
                if (_settingsManager.AsyncModule)
                {
                    // The inner AsyncModule test repeats the outer one, so in this branch the
                    // configured ini file is deleted, if present, before package work starts.
                    if (_settingsManager.AsyncModule && File.Exists(_settingsManager.Ini))
                        File.Delete(_settingsManager.Ini);

                    // flexAppDias is passed by ref and comes back filtered, so ManageShortcuts
                    // below sees only DIAs whose filter passed and that carry packages.
                    var packages = InitialPackageWork(ref flexAppDias, iniName);

                    // On single-user hosts, packages whose child or bulk mount directory already
                    // existed at gather time are torn down first with realLogoff false. That
                    // removes their child disks and bulk directories but skips HardReverse and
                    // shortcut target removal, so LogonDias starts from fresh children.
                    if (!_isMultiUserEnv)
                    {
                        // prelogon
                        LogoffDias(
                            packages
                                .Where(x => x.IsPackageAlreadyInstalled)
                                .ToList(), false);
                    }
                    else
                    {
                        _logManager.WriteDebug("_isMultiUserEnv==true, skipping prelogon logoff");
                    }

                    // LogonReport prints the timing lists and logon time that LogonDias and its
                    // helpers fill, so it must come after it.
                    LogonDias(packages);
                    LogonReport();

                    ManageShortcuts(flexAppDias);
                }
                else
                {
                    LaunchModuleInSeparateAsyncProcess();
                }
            }

            //run what we can of the shortcut cleanup 
            if (_photonAgentService.IsInstalled())
            {
                _logManager.WriteDebug("appstream detected, will not run shortcut cleanup");
                return;
            }

            // RunAsync(true) is reached both after processing and when nothing was processed.
            _shortcutCleanupExe.RunAsync(true);
        }

        /// <summary>
        /// Processes the Vhd Dias during logoff
        /// </summary>
        /// <param name="flexAppDias">A <c>List</c> of DIAS to process</param>
        /// <param name="iniName">A <c>string</c> containing the ini name</param>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniName)
        {
            // Unlike Logon, this path has no async relaunch and no shortcut cleanup. realLogoff is
            // true, which enables HardReverse and the removal of valid shortcut targets.
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                var packages = InitialPackageWork(ref flexAppDias, iniName);
                LogoffDias(packages, true);
            }
        }

        #endregion

        #region [ methods private bool ]

        /// <summary>
        /// Checks <c>FlexAppDia</c> objects for possible filters and checks said filters for possible strings
        /// </summary>
        /// <param name="flexAppDias">A <c>List</c> of DIAS to process</param>
        /// <returns></returns>
        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
        {
            // An empty list returns false. Otherwise the result is true when the filter module
            // accepts the Filter of any one DIA, so one passing DIA is enough to run the module;
            // ProcessFilters later drops the ones that fail.
            if (!flexAppDias.Any())
                return false;

            return flexAppDias.Any(x => _filterModule.Process(x.Filter));
        }

        #endregion

        #region [ methods protected virtual void ]

        #region ------ general ------

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> InitialPackageWork(ref IList<FlexAppDia> flexAppDias, string iniName)
        {
            // Must run first: it sets the multi-user flag, session id, service flags and tuning
            // fields that every later step reads.
            LoadMachineData();

            flexAppDias = ProcessFilters(flexAppDias);

            // A non-empty PortabilityUid replaces iniName as the text hashed into the bulk mount
            // directory name.
            var packages = GatherPackages(flexAppDias, iniName, _settingsManager.PortabilityUid);

            // Rewrites cloud and cache-mode packages to local paths in their child folders and
            // loads their PackageXml. Other packages keep their accessible remote paths.
            GetCloudPackages(packages);

            return packages;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void LogonDias(List<Package> packages)
        {
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            var timer = new Stopwatch();
            timer.Start();

            // The container service is started only if LoadIsContainerServiceRunning found it
            // stopped. Shadow creation and JIT playback below go through that service.
            if (!_isContainerServiceRunning)
                _brisatecContainerService.Start();

            // Old root folders are hidden and given inheritable Users rights. The current root
            // gets the same treatment only when it is created here; an existing root is left as
            // is.
            HideOldRootMountDirs();
            CreateAndHideRootMountDir();

            // CreateShadows needs the PackageXml loaded by GetCloudPackages, whose DateModified it
            // passes on. Packages without one get no shadow.
            CreateShadows(packages);
            CalcuatePackagesUseJit(packages, true);
            // JIT packages move to the front. The single-user split below then hands all JIT
            // packages to LogonPackages before any regular package is touched.
            packages = SortPackages(packages);
            LogPackages(packages);

            // Multi-user hosts send every package through LogonPackage, so each one gets the mutex
            // and token handling. Single-user hosts split the packages by UseJitCalcuated.
            if (_isMultiUserEnv)
            {
                LogonPackages(packages);
            }
            else
            {
                var diasToProcessJit = packages
                    .Where(x => x.UseJitCalcuated)
                    .ToList();

                var diasToProcessNrm = packages
                    .Where(x => !x.UseJitCalcuated)
                    .ToList();

                LogonPackages(diasToProcessJit);

                // Exactly one regular package takes the per-package path; zero, or two or more,
                // take the bulk path, which returns at once for zero. For example, 3 JIT and 1
                // regular give two LogonPackages calls, while 3 JIT and 4 regular give
                // LogonPackages for the 3 and then LogonPackagesInBulk with 4.
                switch (diasToProcessNrm.Count)
                {
                    case 1:
                        // version 2
                        LogonPackages(diasToProcessNrm);
                        break;
                    default:
                        // version 3
                        LogonPackagesInBulk(diasToProcessNrm);
                        break;
                }
            }

            // Writes Validate = True into the JitCut config if that file exists; a missing or
            // malformed file is only logged.
            SetJitCutConfig(_appPaths.JitCutExeConfig, true);
            timer.Stop();
            _logonDiasTime = timer.ElapsedMilliseconds;
        }

        [Log]
        protected virtual void LogonPackages(List<Package> packages)
        {
            // Uses the DiaLogonTuning batch size. With -1 or an unset value packages run one at a
            // time, with 0 all run in parallel, and with N they run in parallel groups of N with
            // the logon batch wait after each group.
            ForEach(_diaLogonBatchSize, _diaLogonBatchWait, packages, LogonPackage);
        }

        [Log]
        protected virtual void LogonPackage(Package package)
        {
            // Any failure is logged and swallowed, so one bad package does not stop the others in
            // the ForEach.
            try
            {
                // On multi-user hosts the steps run inside the package mutex and end by writing
                // this user's SID token. LogoffPackage counts those tokens to decide whether
                // anyone else still uses the shared child disk.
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
                    // The order is fixed: the child disk must exist before it is mounted, and the
                    // mount directory must be populated before replay. For JIT packages
                    // MountChildVhd returns early, and ReplayPackage starts JIT playback instead.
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
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            // Each stage returns only the packages that got through it. A package whose child
            // creation throws is never mounted, and one whose mount throws is never replayed.
            var packages1 = CreateChildVhds(packages);

            // A DiaMountTuning bulk above 1 mounts several child disks per call into the shared
            // per-DIA BulkMountDir. Otherwise each child is mounted into its own ChildMountDir.
            if (_diaMountInBulk > 1)
            {
                packages1 = MountChildVhdsInBulk(packages1);
            }
            else
            {
                packages1 = MountChildVhds(packages1);
            }

            //Start play backs
            if (_diaMountInBulk <= 1)
            {
                // Single mounts populated each ChildMountDir, so those directories are replayed.
                // Bulk mounts populated BulkMountDir, which is replayed as a whole when the replay
                // bulk setting is 1 and subfolder by subfolder otherwise.
                ForEach(_diaReplayBatchSize, _diaReplayBatchWait, packages1.Select(x => x.ChildMountDir).ToList(), ReplayDirectory);
            }
            else if (_diaReplayInBulk == 1)
            {
                ReplayPackagesInBulkFromRoot(packages1);
            }
            else
            {
                ReplayPackagesInBulkFromSubDir(packages1);
            }

            // playbacks that fail possibly local state issues
            var playbacksNotSuccessful = packages.Except(packages1).ToList();
            // packages1 shrinks only where child creation or mounting dropped a package; replay
            // results do not change it. Each dropped package is torn down with realLogoff true and
            // then tried once more through LogonPackage, which takes the single-package path.
            if (playbacksNotSuccessful.Count > 0)
            {
                _logManager.WriteWarning("some packages failed to playback, attempting to clean up...");
                playbacksNotSuccessful.ForEach(package=> LogoffPackage(package, true));
                _logManager.WriteWarning("attempting one more time to playback failed packages...");
                playbacksNotSuccessful.ForEach(LogonPackage);
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void LogoffDias(List<Package> packages, bool realLogoff)
        {
            if (packages == null || packages.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            // Starts the container service if it was found stopped, since JIT reversal and shadow
            // deletion go through it.
            if (!_isContainerServiceRunning)
                _brisatecContainerService.Start();

            // JIT state is recomputed with logon false, which skips the mount directory emptiness
            // test, so ReversePackage knows whether to undo a JIT playback.
            CalcuatePackagesUseJit(packages, false);
            LogPackages(packages);

            // Bulk mount subdirectories are reversed before the per-package teardown, while their
            // disks are still mounted. Directories that do not exist are skipped.
            ReversePackagesInBulk(packages);

            // Bulk directories are deleted only after every package has gone through reverse,
            // unmount and child cleanup.
            LogoffPackages(packages, realLogoff);
            DeleteBulkMountDirs(packages);

            // Acts only on a real logoff on a single-user host, subject to the further gates
            // inside HardReverse.
            HardReverse(realLogoff);

            if (realLogoff)
                _flexAppDiaShortcutManager.RemoveValidTargets();
        }

        [Log]
        protected virtual void LogoffPackages(List<Package> packages, bool realLogoff)
        {
            // Uses the DiaLogoffTuning batch size and wait, with the same sequential, parallel or
            // grouped modes as logon.
            ForEach(_diaLogoffBatchSize, _diaLogoffBatchWait, packages, package => LogoffPackage(package, realLogoff));
        }

        [Log]
        protected virtual void CleanupShadowedVhd(Package package)
        {
            // For Cloud and LwCloud package types and for cache-mode packages, the container
            // service is asked to delete the shadow at ParentVhdFile. For all other packages
            // ParentVhdFile is the source disk, and nothing is deleted.
            if (package.PackageType == PackageType.Cloud ||
                package.PackageType == PackageType.LwCloud ||
                package.UseCacheMode)
            {
                _brisatecContainerService.DeleteShadowVhd(package.ParentVhdFile);
            }
        }

        [Log]
        protected virtual void LogoffPackage(Package package, bool realLogoff)
        {
            // On multi-user hosts this user's token is removed inside the package mutex, and the
            // package is torn down only if no other .token file remains. For example, with two
            // users logged on, the first logoff leaves one token, so the disk stays mounted for
            // the second user.
            if (_isMultiUserEnv)
            {
                LockPackage(package, () =>
                {
                    DeleteUserToken(package);
                    var usages = CountUserTokens(package);
                    if (usages > 0)
                    {
                        _logManager.WriteDebug($"package usage is {usages}, dont need to uninstall");
                        return;
                    }

                    // Each step is wrapped in TryWarn, so a failed reverse or unmount still lets
                    // the later cleanup steps run.
                    TryWarn(()=>ReversePackage(package));
                    TryWarn(() => UnmountChildVhd(package));
                    TryWarn(() => DeleteChildVhd(package, realLogoff));
                    TryWarn(() => CleanupShadowedVhd(package));
                });
            }
            else
            {
                TryWarn(() => ReversePackage(package));
                TryWarn(() => UnmountChildVhd(package));
                TryWarn(() => DeleteChildVhd(package, realLogoff));
                TryWarn(() => CleanupShadowedVhd(package));
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ManageShortcuts(IList<FlexAppDia> flexAppDias)
        {
            if (flexAppDias == null || flexAppDias.Count == 0)
            {
                _logManager.WriteDebug("no flexappdias, will not process");
                return;
            }

            // Package XMLs are gathered again from the DIA list, with cloud XMLs downloaded if
            // needed, separately from the Package objects used at logon.
            var packageXmls = GatherPackageXmls(flexAppDias);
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

            // Registers the links of these XMLs as valid shortcut targets. Logoff removes them
            // again through RemoveValidTargets when realLogoff is true.
            _flexAppDiaShortcutManager.AddToValidTargets(packageXmls);
        }

        [Log]
        protected virtual IList<FlexAppDia> ProcessFilters(IList<FlexAppDia> flexAppDias)
        {
            var filteredFlexAppDias = new List<FlexAppDia>();
            // count advances only when a DIA is kept, so the numbers in the debug messages are the
            // count of kept DIAs at that point rather than positions in the input.
            int count = 0;

            foreach (var flexAppDia in flexAppDias)
            {
                if (!_filterModule.Process(flexAppDia.Filter))
                {
                    _logManager.WriteDebug($"Filter == false, will not process flexappdia {count}");
                    continue;
                }

                // DIAs with a null or empty package list are dropped even when their filter
                // passes.
                if (flexAppDia.FlexAppPackages == null || flexAppDia.FlexAppPackages.Count == 0)
                {
                    _logManager.WriteDebug($"no packages, will not process flexappdia {count}");
                    continue;
                }

                filteredFlexAppDias.Add(flexAppDia);

                count++;
            }

            return filteredFlexAppDias;
        }

        [Log]
        protected virtual void LogPackages(List<Package> packages)
        {
            // Each Package is passed to WriteDebug as an object, so what gets logged depends on
            // that overload.
            packages.ForEach(_logManager.WriteDebug);
        }

        [Log]
        protected virtual List<Package> SortPackages(List<Package> packages)
        {
            // OrderByDescending on a bool puts true first and keeps the input order within each
            // group. For example, [regular A, JIT B, regular C, JIT D] becomes [B, D, A, C].
            return packages.OrderByDescending(x => x.UseJitCalcuated).ToList();
        }

        [Log]
        protected virtual void HideOldRootMountDirs()
        {
            // Errors are handed to the module error handler under the FlexAppDIA module. Only old
            // roots that actually exist are touched.
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () =>
            {
                foreach (string oldTemporaryDirectory in _appPaths.FlexAppDiaTempOld)
                {
                    if (Directory.Exists(oldTemporaryDirectory))
                    {
                        HideAndSetDirectoryPermissions(oldTemporaryDirectory);
                    }
                }
            });
        }

        [Log]
        protected virtual void CreateAndHideRootMountDir()
        {
            var mountRootDirectory = _appPaths.FlexAppDiaTemp;
            // The hidden attribute and the permissions are applied only when the root is created
            // here.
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
            // A host with the Remote Desktop Services role installed is treated as multi-user.
            _isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug(string.Format("_isMultiUserEnv={0}", _isMultiUserEnv));
        }

        [Log]
        protected virtual void LoadClientServiceData()
        {
            _isClientServiceInstalled = _prouNetClientService.IsInstalled();
            _isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();
            _logManager.WriteDebug(string.Format("_isClientServiceInstalled={0}", _isClientServiceInstalled));
            _logManager.WriteDebug(string.Format("_isUserSameAsClientService={0}", _isUserSameAsClientService));
        }

        [Log]
        protected virtual void LoadSessionId()
        {
            // The session id of the running process is used for shadow requests and JIT playback.
            _sessionId = Process.GetCurrentProcess().SessionId;
            _logManager.WriteDebug(string.Format("_sessionId={0}", _sessionId));
        }

        [Log]
        protected virtual void LoadIsContainerServiceRunning()
        {
            _isContainerServiceRunning = _brisatecContainerService.IsRunning();
            _logManager.WriteDebug(string.Format("_isContainerServiceRunning={0}", _isContainerServiceRunning));
        }

        [Log]
        protected virtual void LoadIsPhotonAgentServiceInstalled()
        {
            _isPhotonAgentServiceInstalled = _photonAgentService.IsInstalled();
            _logManager.WriteDebug(string.Format("_isPhotonAgentServiceInstalled={0}", _isPhotonAgentServiceInstalled));
        }

        [Log]
        protected virtual void LoadPerformanceTuning()
        {
            // Each tuning string is parsed by TranslateTuning, which leaves -9999 for anything
            // missing. The checks below turn values under -1 into defaults: batch size -1
            // (sequential) and waits 0. A value of exactly -1 is kept, and ForEach and the sleeps
            // treat it the same as those defaults.
            var _diaCreateChildTuning = _flexAppDiaSettings.DiaCreateChildTuning;
            // Receives the unused bulk value; create-child tuning has no bulk setting.
            int useless = 0;
            TranslateTuning(_diaCreateChildTuning, out useless, out _diaCreateChildBatchSize, out _diaCreateChildBatchWait,
                            out _diaCreateChildWaitAfter);
            if (_diaCreateChildBatchSize < -1)
                _diaCreateChildBatchSize = -1;
            if (_diaCreateChildBatchWait < -1)
                _diaCreateChildBatchWait = 0;
            if (_diaCreateChildWaitAfter < -1)
                _diaCreateChildWaitAfter = 0;
            _logManager.WriteDebug("DiaCreateChildTuning=" + _diaCreateChildTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}, waitafter={2}", _diaCreateChildBatchSize, _diaCreateChildBatchWait, _diaCreateChildWaitAfter));

            // Example: DiaMountTuning "Bulk=5;BatchWait=200" is lowercased and gives bulk 5, batch
            // size -9999 → -1, batch wait 200 and wait-after -9999 → 0. A missing bulk becomes 10.
            var _diaMountTuning = _flexAppDiaSettings.DiaMountTuning;
            TranslateTuning(_diaMountTuning, out _diaMountInBulk, out _diaMountBatchSize, out _diaMountBatchWait,
                            out _diaMountWaitAfter);
            if (_diaMountInBulk < -1)
                _diaMountInBulk = 10;
            if (_diaMountBatchSize < -1)
                _diaMountBatchSize = -1;
            if (_diaMountBatchWait < -1)
                _diaMountBatchWait = 0;
            if (_diaMountWaitAfter < -1)
                _diaMountWaitAfter = 0;
            _logManager.WriteDebug("DiaMountTuning=" + _diaMountTuning);
            _logManager.WriteDebug(string.Format("bulk={0}, batchsize={1}, batchwait={2}, waitafter={3}", _diaMountInBulk, _diaMountBatchSize, _diaMountBatchWait,
                _diaMountWaitAfter));

            // Replay bulk falls back to 0, so unless the tuning sets bulk=1, bulk replays go
            // subfolder by subfolder.
            var _diaReplayTuning = _flexAppDiaSettings.DiaReplayTuning;
            TranslateTuning(_diaReplayTuning, out _diaReplayInBulk, out _diaReplayBatchSize, out _diaReplayBatchWait,
                            out _diaReplayWaitAfter);
            if (_diaReplayInBulk < -1)
                _diaReplayInBulk = 0;
            if (_diaReplayBatchSize < -1)
                _diaReplayBatchSize = -1;
            if (_diaReplayBatchWait < -1)
                _diaReplayBatchWait = 0;
            if (_diaReplayWaitAfter < -1)
                _diaReplayWaitAfter = 0;
            _logManager.WriteDebug("DiaReplayTuning=" + _diaReplayTuning);
            _logManager.WriteDebug(string.Format("bulk={0}, batchsize={1}, batchwait={2}, waitafter={3}", _diaReplayInBulk, _diaReplayBatchSize, _diaReplayBatchWait,
                _diaReplayWaitAfter));

            var _diaReverseTuning = _flexAppDiaSettings.DiaReverseTuning;
            TranslateTuning(_diaReverseTuning, out useless, out _diaReverseBatchSize, out _diaReverseBatchWait,
                            out _diaReverseWaitAfter);
            if (_diaReverseBatchSize < -1)
                _diaReverseBatchSize = -1;
            if (_diaReverseBatchWait < -1)
                _diaReverseBatchWait = 0;
            if (_diaReverseWaitAfter < -1)
                _diaReverseWaitAfter = 0;
            _logManager.WriteDebug("DiaReverseTuning=" + _diaReverseTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}, waitafter={2}", _diaReverseBatchSize, _diaReverseBatchWait, _diaReverseWaitAfter));

            // Logon and logoff tuning use only batch size and batch wait; the other outputs land
            // in discard variables.
            var _diaLogonTuning = _flexAppDiaSettings.DiaLogonTuning;
            int useless2 = 0;
            TranslateTuning(_diaLogonTuning, out useless, out _diaLogonBatchSize, out _diaLogonBatchWait, out useless2);
            if (_diaLogonBatchSize < -1)
                _diaLogonBatchSize = -1;
            if (_diaLogonBatchWait < -1)
                _diaLogonBatchWait = 0;
            _logManager.WriteDebug("DiaLogonTuning=" + _diaLogonTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}", _diaLogonBatchSize, _diaLogonBatchWait));

            var _diaLogoffTuning = _flexAppDiaSettings.DiaLogoffTuning;
            int useless3 = 0;
            TranslateTuning(_diaLogoffTuning, out useless2, out _diaLogoffBatchSize, out _diaLogoffBatchWait,
                            out useless3);
            if (_diaLogoffBatchSize < -1)
                _diaLogoffBatchSize = -1;
            if (_diaLogoffBatchWait < -1)
                _diaLogoffBatchWait = 0;
            _logManager.WriteDebug("DiaLogoffTuning=" + _diaLogoffTuning);
            _logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}", _diaLogoffBatchSize, _diaLogoffBatchWait));
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> GatherPackages(IList<FlexAppDia> flexAppDias, string iniName, string sessionUid)
        {
            var packages = new List<Package>();

            var count = 0;
            // The current Windows user's SID string names the per-user token file, so each user of
            // a shared child disk leaves a distinct token.
            var ntAccount = new NTAccount(WindowsIdentity.GetCurrent().Name);
            var securityIdentifier = ntAccount.Translate(typeof (SecurityIdentifier)).ToString();
            // The index that names each bulk folder counts DIAs, not packages, so all packages of
            // one DIA share a BulkMountDir. For example, with H the hash of the session seed, the
            // second DIA's packages go to the mount root, then H, then 1.
            foreach (var kv in flexAppDias)
            {

                foreach (var pkg in kv.FlexAppPackages)
                {
                    var package = new Package();
                    // Paths are built from the VHD name without its extension: for App.vhd, the
                    // XML and icon are App.package.xml and App.package.ico in the same folder.
                    // RemoteParentVhdFile keeps the primary location before GetAccessibleFile may
                    // swap in a secondary one. The MD5 is then taken of the possibly swapped
                    // ParentVhdFile and names both the child folder and the single-mount
                    // directory.
                    var packageName = Path.GetFileNameWithoutExtension(pkg.FlexAppPackage.VhdName);
                    package.ParentVhdFile = _fileSystem.Path.Combine(pkg.FlexAppPackage.VhdPath, pkg.FlexAppPackage.VhdName);
                    package.RemoteParentVhdFile = package.ParentVhdFile;
                    package.PackageXmlFile = _fileSystem.Path.Combine(pkg.FlexAppPackage.VhdPath, packageName + ".package.xml");
                    package.PackageIcoFile = _fileSystem.Path.Combine(pkg.FlexAppPackage.VhdPath, packageName + ".package.ico");

                    package.ParentVhdFile = _secondaryPath.GetAccessibleFile(package.ParentVhdFile, "ParentVhdFile");
                    package.PackageXmlFile = _secondaryPath.GetAccessibleFile(package.PackageXmlFile, "PackageXmlFile");
                    package.PackageIcoFile = _secondaryPath.GetAccessibleFile(package.PackageIcoFile, "PackageIcoFile");

                    package.ParentVhdFileNameMd5 = _hashManager.HashString(package.ParentVhdFile);
                    package.ChildVhdDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder, package.ParentVhdFileNameMd5);
                    package.ChildVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, "child-" + packageName + ".vhd");
                    package.UserTokenFile = _fileSystem.Path.Combine(package.ChildVhdDir, securityIdentifier + ".token");
                    package.LocalPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir, packageName + ".package.ico");
                    package.UseJitRaw = pkg.UseJit;
                    package.UseJitCalcuated = false;
                    package.PackageXml = null;
                    package.UseCacheMode = pkg.FlexAppPackage.UseCacheMode;
                    package.ChildMountDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, package.ParentVhdFileNameMd5);
                    package.BulkMountDir = _fileSystem.Path.Combine(_fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, _hashManager.HashString(string.IsNullOrEmpty(sessionUid) ? iniName : sessionUid)), count.ToString());
                    package.PackageType = (PackageType)pkg.FlexAppPackage.PackageType;
                    package.IsPackageAlreadyInstalled = Directory.Exists(package.ChildMountDir) || Directory.Exists(package.BulkMountDir);

                    // IsPackageAlreadyInstalled is fixed here from whether either mount directory
                    // exists at gather time; Logon uses it to pick the packages for the prelogon
                    // teardown.
                    packages.Add(package);
                }
                // Advances once per DIA, after all of its packages have been added.
                count++;
            }

            return packages;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void GetCloudPackageXmls(List<Package> packages)
        {
            foreach (var package in packages)
            {

                try
                {
                    // Only cloud paths are handled; local packages keep their PackageXmlFile. The
                    // local name is the text after the last separator, with forward slashes
                    // treated as backslashes for the search. Since that replace keeps the length,
                    // the index fits the original string, so "x/y/App.package.xml" gives
                    // App.package.xml under ChildVhdDir.
                    var isCloud = _fileSystem.Path.IsCloud(package.ParentVhdFile);
                    if (isCloud)
                    {
                        _logManager.WriteDebug("GetCloudPackageXmlsL: Cloud package type detected; vhd path : " + package.ParentVhdFile);
                        var localXmlfile = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
                        var fileXmlExists = File.Exists(localXmlfile);
                        // A copy already in the child folder is used without contacting the cloud.
                        if (fileXmlExists)
                        {
                            _logManager.WriteDebug("GetCloudPackageXmls: file already exists locally; nothing to download from the cloud.");
                            package.PackageXmlFile = localXmlfile;
                            continue;
                        }

                        package.PackageXmlFile = PathUtil.FixCloudPathIdentifier(package.PackageXmlFile);

                        // LwCloud packages use the LwCloud application S3 credentials, others the
                        // configured S3 credentials. The setting is made on the shared S3 file
                        // system, so it stays in force for later calls until another package
                        // changes it.
                        if (package.PackageType == PackageType.LwCloud)
                        {
                            _fileSystem.S3FileSystem.Credentials(LwCloud.AppCredentials, _s3Configuration);
                        }
                        else
                        {
                            _fileSystem.S3FileSystem.Credentials(_s3Credential, _s3Configuration);
                        }

                        // A non-empty SAS URI switches the Azure configuration to SAS use. Without
                        // one, this method sets no Azure credentials.
                        if (!String.IsNullOrEmpty(_azureCredential.AzureSasUri))
                        {
                            _logManager.WriteDebug("setting azure use sas to true");
                            _azureConfiguration.UseSas = true;
                            _fileSystem.AzureFileSystem.Credentials(_azureCredential, _azureConfiguration);
                        }

                        DownloadRemoteFile(localXmlfile, package.PackageXmlFile);
                        package.PackageXmlFile = localXmlfile;
                    }
                }
                catch (Exception exception)
                {
                    // A failure for one package is logged and the loop continues, leaving that
                    // package's PackageXmlFile at whatever value it had reached.
                    _logManager.WriteWarning($"GetCloudPackageXmls: Error with {package.ParentVhdFile}: {exception.GetType().Name} {exception.Message}, will not gather cloud xml");
                }
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void GetCloudPackages(List<Package> packages)
        {
            foreach (var package in packages)
            {
                // Cloud packages get provider credentials, then their XML and icon are fetched
                // into ChildVhdDir when missing, with a fallback to secondary paths. ParentVhdFile
                // is then pointed at ChildVhdDir plus the disk's file name, which is where
                // CreateShadows later asks the container service to place the shadow.
                if (_fileSystem.Path.IsCloud(package.ParentVhdFile))
                {
                    _logManager.WriteDebug($"Cloud package type ({package.PackageType}) detected; vhd path : {package.ParentVhdFile}");
                    if (package.PackageType == PackageType.LwCloud)
                    {
                        _fileSystem.S3FileSystem.Credentials(LwCloud.AppCredentials, _s3Configuration);
                    }
                    else
                    {
                        _fileSystem.S3FileSystem.Credentials(_s3Credential, _s3Configuration);
                    }

                    if (!String.IsNullOrEmpty(_azureCredential.AzureSasUri))
                    {
                        _logManager.WriteDebug("setting azure use sas to true");
                        _azureConfiguration.UseSas = true;
                        _fileSystem.AzureFileSystem.Credentials(_azureCredential, _azureConfiguration);
                    }

                    var localXmlfile = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    if (!File.Exists(localXmlfile))
                    {
                        DownloadRemoteFile(localXmlfile, package.PackageXmlFile);
                    }

                    var localIcofile = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    if (!File.Exists(localIcofile))
                    {
                        DownloadRemoteFile(localIcofile, package.PackageIcoFile);
                    }

                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = localXmlfile;
                    package.PackageIcoFile = localIcofile;
                    // A failed download leaves no local XML. The package stays in the list with
                    // PackageXml null, so CreateShadows skips it and CalcuatePackagesUseJit marks
                    // it non-JIT.
                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning("Could not locate a valid local PackageXml file (" + package.PackageXmlFile + ")");
                        continue;
                    }

                    // PackageXml is loaded only once; a value that is already set is kept.
                    if (package.PackageXml == null)
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                }
                else if (package.UseCacheMode)
                {
                    // Cache-mode packages on non-cloud paths get the same local rewrite into
                    // ChildVhdDir, without any cloud credentials being set.
                    _logManager.WriteDebug("Cache Mode detected; vhd path : " + package.ParentVhdFile);
                    var localXmlfile = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    if (!File.Exists(localXmlfile))
                    {
                        // Passing false skips the secondary path search for cache-mode downloads.
                        DownloadRemoteFile(localXmlfile, package.PackageXmlFile, false);
                    }

                    var localIcofile = _fileSystem.Path.Combine(package.ChildVhdDir, package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.InvariantCulture) + 1));

                    if (!File.Exists(localIcofile))
                    {
                        DownloadRemoteFile(localIcofile, package.PackageIcoFile, false);
                    }

                    package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
                    package.PackageXmlFile = localXmlfile;
                    package.PackageIcoFile = localIcofile;
                    if (!File.Exists(package.PackageXmlFile))
                    {
                        _logManager.WriteWarning("Could not locate a valid local PackageXml file [cache mode] (" + package.PackageXmlFile + ")");
                        continue;
                    }

                    if (package.PackageXml == null)
                        package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);
                }
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void CreateShadows(List<Package> packages)
        {
            foreach (var package in packages)
            {
                // The cloud test uses RemoteParentVhdFile because GetCloudPackages has already
                // replaced ParentVhdFile with the local shadow path.
                if (_fileSystem.Path.IsCloud(package.RemoteParentVhdFile))
                {
                    _logManager.WriteDebug(string.Format("IsCloud : true for package '{0}'", package.ParentVhdFile));
                    if (package.PackageXml == null)
                    {
                        _logManager.WriteWarning("no package xml means no shadow will be created!!!, skipping");
                        continue;
                    }

                    // An existing file at the local ParentVhdFile is taken to be a shadow that is
                    // already present, and no new one is requested.
                    if (File.Exists(package.ParentVhdFile))
                    {
                        _logManager.WriteDebug(string.Format("?shadow? vhd file '{0}' already exists, skipping", package.ParentVhdFile));
                        continue;
                    }

                    // Backslashes become forward slashes before the remote path is parsed and
                    // checked.
                    var replacePath = package.RemoteParentVhdFile.Replace("\\", "/");

                    CreateShadowForDisk(replacePath, package);
                }
                else if (package.UseCacheMode)
                {
                    _logManager.WriteDebug(string.Format("UseCacheMode : true for package '{0}'", package.ParentVhdFile));
                    if (package.PackageXml == null)
                    {
                        _logManager.WriteWarning("no package xml means no shadow will be created!!!, skipping");
                        continue;
                    }

                    if (File.Exists(package.ParentVhdFile))
                    {
                        _logManager.WriteDebug(string.Format("?shadow? vhd file '{0}' already exists, skipping", package.ParentVhdFile));
                        continue;
                    }

                    // Cache mode asks the container service for a cifs shadow of the remote disk
                    // at the local ParentVhdFile. The first four arguments are passed empty,
                    // together with the session id and the package XML's DateModified.
                    _brisatecContainerService.CreateShadowVhd(
                        "",
                        "",
                        "",
                        "",
                        package.RemoteParentVhdFile,
                        "cifs",
                        package.ParentVhdFile,
                        _sessionId,
                        package.PackageXml.DateModified);
                }
                else
                {
                    _logManager.WriteDebug("UseCacheMode : false && IsCloud : false, so no shadow will be created.");
                    continue;
                }

            }
        }

        [Log(Args = true)]
        protected virtual void DownloadRemoteFile(string localFilePath, string filePathFromPackage, bool checkSecondaryLocation = true)
        {
            // A failing Exists call counts as not found, so a credential error falls through to
            // the secondary paths instead of throwing.
            var remoteFileExists = false;
            try
            {
                remoteFileExists = _fileSystem.File.Exists(filePathFromPackage);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + filePathFromPackage + " failed: check credentials.");
            }
            _logManager.WriteDebug(string.Format("remoteFileExists : {0}", remoteFileExists));

            if (remoteFileExists)
            {
                _logManager.WriteDebug("File exists remotely: downloading now");
                _fileSystem.File.Download(filePathFromPackage, localFilePath, true);
                return;
            }

            // Secondary locations are tried in the order returned, and the first one that exists
            // is downloaded. When none exists, nothing is written and no error is raised, so
            // callers check for the local file themselves.
            if (checkSecondaryLocation == true)
            {
                _logManager.WriteDebug("Target file " + filePathFromPackage + " not found.  Attempting secondary paths");
                var secondaryLocations = _secondaryPath.Get(filePathFromPackage);

                if (secondaryLocations != null && secondaryLocations.Count > 0)
                {
                    foreach (var location in secondaryLocations)
                    {
                        _logManager.WriteDebug("Attempting to find target file at secondary path " + location);
                        var remoteSecondaryFile = false;
                        try
                        {
                            remoteSecondaryFile = _fileSystem.File.Exists(location);
                        }
                        catch
                        {
                            _logManager.WriteDebug("Calling Exists for " + location + " failed: check credentials.");
                        }

                        if (remoteSecondaryFile)
                        {
                            _logManager.WriteDebug("Target file found at secondary path " + location);
                            _fileSystem.File.Download(location, localFilePath, true);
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

        [Log]
        protected virtual void CreateShadowForDisk(string remoteVhdPath, Package package)
        {
            // Check to see that we don't already exist to ensure existence is rooted in- session
            var shadowExists = false;
            // A shadow counts as existing only if one registered with the container service has
            // the same local path and the same parsed remote key. A shadow of another disk at this
            // local path does not block creation.
            var shadowedVhds = _brisatecContainerService.GetShadowedVhds();
            if (shadowedVhds.Count > 0)
            {
                string host;
                string bucket;
                string parsedKey;

                _fileSystem.Path.Parse(remoteVhdPath, out host, out bucket, out parsedKey);

                shadowExists = shadowedVhds.Any(diskShadow => diskShadow.LocalPath == package.ParentVhdFile && diskShadow.RemotePath == parsedKey);
            }

            if (shadowExists)
            {
                _logManager.WriteDebug($"Found existing shadow for {package.ParentVhdFile}; Will not create a new shadow.");
                return;
            }

            //get secondary locations and add those as well if we find any
            var secondaryLocations = _secondaryPath.Get(remoteVhdPath);
            DiskShadow shadow;
            // With secondary locations the shadow becomes a Composite whose BackingList orders the
            // sources. An existing primary comes first, followed by the existing secondaries in
            // order. If the primary is missing, the first existing secondary goes to the front and
            // the primary is appended last. For example, a missing primary with A and B present
            // gives [A, B, primary]; a present primary with only B present gives [primary, B].
            if (secondaryLocations != null && secondaryLocations.Count > 0)
            {
                _logManager.WriteDebug("Creating a list of secondary path information...");
                shadow = new DiskShadow()
                {
                    Kind = "Composite",
                    LocalPath = package.ParentVhdFile,
                
                };

                // Indication that a backing has already been placed first in the list
                var usedPrimary = false;
                // Backing entries for secondaries carry an empty local path; only the Composite
                // and the primary entry carry ParentVhdFile.
                var primaryShadowData = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);

                // Check to see that the primary path exists in storage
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
                    shadow.BackingList.Add(primaryShadowData);
                    usedPrimary = true;
                }
                // Secondaries that do not exist, or whose Exists check threw, are left out of the
                // backing list.
                foreach (var path in secondaryLocations)
                {
                    var shadowData = CreateDiskShadowData(path, string.Empty, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
                    _logManager.WriteDebug("Secondary path -" + path + " for " + package.ParentVhdFile + " getting added...");
                    if (shadowData != null)
                    {
                        _logManager.WriteDebug("Shadow data successfully created for " + shadowData.RemotePath);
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
                            if (!usedPrimary)
                            {
                                _logManager.WriteDebug("Adding Secondary backing (" + path + ") as first choice due to missing primary backing");
                                usedPrimary = true;
                                shadow.BackingList.Insert(0, shadowData);
                            }
                            else
                            {
                                shadow.BackingList.Add(shadowData);
                            }
                        }
                    }
                }
                // Check to see that our primary backing is added even when the secondaries are unavailable make sure
                // we're still adding our primary backing as an option.
                if (!primaryExists)
                {
                    shadow.BackingList.Add(primaryShadowData);
                }
            }
            else
            {
                // Without secondaries, the single backing entry is itself the shadow sent to the
                // container service.
                shadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile, package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);

            }
            _brisatecContainerService.CreateShadowVhd(
                shadow,
            _sessionId);
        }

        /// <summary>
        /// Builds one backing entry. The path is parsed into host, bucket and key; the key becomes
        /// RemotePath and the region comes from the file system. LastModifiedTicks holds the UTC
        /// ticks of the package XML's DateModified. Kind and credentials depend on the provider:
        /// s3, azureBlob, googlecloud, or cifs for non-cloud paths. A cloud path matching none of
        /// the three keeps Kind unset.
        /// </summary>
        private DiskShadow CreateDiskShadowData(string pathToShadow, string localPath, DateTime lastModified,
            bool isLwCloud = false)
        {
            string key;
            string host;
            string bucket;

            _fileSystem.Path.Parse(pathToShadow, out host, out bucket, out key);

            var region = _fileSystem.Directory.GetRegion(pathToShadow);

            var diskShadow = new DiskShadow()
            {
                Region = region,
                RemotePath = key,
                LocalPath = localPath,
                LastModifiedTicks = lastModified.ToUniversalTime().Ticks
            };

            if (_fileSystem.Path.IsS3(pathToShadow))
            {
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
                if (!String.IsNullOrEmpty(_azureCredential.AzureSasUri))
                {
                    _logManager.WriteDebug("sending create shadow the sas url instead of account name and key");
                    // With a SAS URI, the Azure credential is a container listing URI built by
                    // SasUri with the bucket as the container. Otherwise it is a storage
                    // connection string built from the account name and key.
                    diskShadow.AzureCredential = SasUri(_azureCredential.AzureSasUri, bucket, null);
                }
                else
                {
                    diskShadow.AzureCredential = "DefaultEndpointsProtocol=https;AccountName=" +
                                             _azureCredential.AccountName + ";AccountKey=" + _azureCredential.AccountKey;
                }
                diskShadow.Kind = "azureBlob";
                diskShadow.AzureBlobContainerName = bucket;
            }
            else if (_fileSystem.Path.IsGoogle(pathToShadow))
            {
                // The Google credentials JSON is sent as Base64 of its UTF-8 bytes.
                var googleJsonEncoded =
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(_googleCredential.CredentialsJson));
                diskShadow.GoogleCredentialJson = googleJsonEncoded;
                diskShadow.Kind = "googlecloud";
                diskShadow.BucketName = bucket;
            }
            else if (!_fileSystem.Path.IsCloud(pathToShadow))
            {
                diskShadow.Kind = "cifs";
            }

            return diskShadow;
        }

        /// <summary>
        /// Splits the SAS URI at "?" into a base and a query, and requires exactly two non-empty
        /// parts, otherwise it throws ArgumentException. With no key it builds base + container +
        /// "?restype=container&amp;comp=list&amp;" + query; with a key, base + container + "/" +
        /// key + "?" + query. For example, base "B/", container "c" and query "q" give
        /// "B/c?restype=container&amp;comp=list&amp;q". An empty URI or container returns the input
        /// unchanged.
        /// </summary>
        protected string SasUri(string initialSasUri, string container, string key)
        {
            if (String.IsNullOrEmpty(initialSasUri))
                return initialSasUri;

            if (String.IsNullOrEmpty(container))
                return initialSasUri;

            var uri_parts = initialSasUri.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
            if (uri_parts.Length != 2)
                throw new ArgumentException("unexpected initialSasUri " + initialSasUri);

            var usedSasUri = String.IsNullOrEmpty(key) ? uri_parts[0] + container + "?restype=container&comp=list&" + uri_parts[1] : uri_parts[0] + container + "/" + key + "?" + uri_parts[1];

            _logManager.WriteDebug("using initialSasUri=" + MaskSasUri(initialSasUri));
            _logManager.WriteDebug("using usedSasUri=" + MaskSasUri(usedSasUri));
            return usedSasUri;
        }

        /// <summary>
        /// Keeps everything before "sig=" and replaces the rest with "sig=XXX", so any query
        /// parameters after the signature are also dropped from the log.
        /// </summary>
        private static string MaskSasUri(string sasUri)
        {
            var sigIndex = sasUri.IndexOf("sig=", StringComparison.Ordinal);
            return sasUri.Substring(0, sigIndex) + "sig=XXX";
        }

        /// <summary>
        /// JIT is chosen only when all of these hold: the DIA entry asked for JIT, the package XML
        /// file exists, at logon the child mount directory is absent or empty, and the XML lists at
        /// least one link. Each rejection records its reason in UseJitDebugMessage, and any
        /// exception counts as a rejection.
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

                    // A populated mount directory counts as an existing mount, so the regular path
                    // is kept. A directory that cannot be listed is treated as populated.
                    if (logon && Directory.Exists(package.ChildMountDir))
                    {
                        bool childMountDirIsEmpty;
                        try
                        {
                            childMountDirIsEmpty = Directory.GetFiles(package.ChildMountDir).Length == 0 && Directory.GetDirectories(package.ChildMountDir).Length == 0;
                        }
                        catch
                        {
                            childMountDirIsEmpty = false;
                        }

                        if (!childMountDirIsEmpty)
                        {
                            package.UseJitDebugMessage = "child mount directory is not empty, will not use jit";
                            package.UseJitCalcuated = false;
                            continue;
                        }
                    }

                    // The XML is parsed again here, replacing any PackageXml loaded by
                    // GetCloudPackages; JIT playback and reversal use these links.
                    var localXmlfile = package.PackageXmlFile;

                    package.PackageXml = PackageXmlSerializer.Deserialize(localXmlfile);

                    if (package.PackageXml.Links == null || package.PackageXml.Links.Count < 1)
                    {
                        package.UseJitDebugMessage = "package.xml contains no link data, will not use jit";
                        package.UseJitCalcuated = false;
                        continue;
                    }

                    package.UseJitCalcuated = true;

                }
                catch (Exception exception)
                {
                    var message = $"CalcuatePackagesUseJit Error with {package.PackageXmlFile}: {exception.GetType().Name} {exception.Message}, will not use jit";
                    _logManager.WriteWarning(message);
                    package.UseJitDebugMessage = message;
                    package.UseJitCalcuated = false;
                }
            }
        }

        [Log]
        protected virtual List<PackageXml> GatherPackageXmls(IList<FlexAppDia> flexAppDias)
        {
            // The empty ini and session values only affect BulkMountDir, which this path does not
            // use.
            var packages = GatherPackages(flexAppDias, "", "");
            GetCloudPackageXmls(packages);

            var packageXmls = new List<PackageXml>();
            foreach (var package in packages)
            {
                try
                {
                    // Non-cloud packages are read from their accessible remote path. A file that
                    // fails to load is logged and skipped, so the result can be shorter than the
                    // package list.
                    var localXmlfile = package.PackageXmlFile;

                    packageXmls.Add(PackageXmlSerializer.Deserialize(localXmlfile));
                }
                catch (Exception exception)
                {
                    _logManager.WriteWarning(
                        $"GatherPackageXmls Error with {package.PackageXmlFile}: {exception.GetType().Name} {exception.Message}, will not gather xml");
                }
            }

            return packageXmls;
        }

        /// <summary>
        /// JIT playback is retried up to 10 times, with a delay drawn once per call between 4001
        /// and 5999 ms. If it still throws, the child disk is mounted and replayed the regular way.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ReplayPackage(Package package)
        {
            if (package.UseJitCalcuated)
            {
                var sessionid = _sessionId;
                // Without a session lock, JIT playback gets session -1 instead of the real session
                // id.
                if (!GetSessionLock())
                {
                    sessionid = -1;
                }

                var packageIcoFile = package.PackageIcoFile;

                // The icon check goes through the cloud-aware file system, and a failing call
                // counts as a missing icon.
                var icfile = false;
                try
                {
                    icfile = _fileSystem.File.Exists(package.PackageIcoFile);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + package.PackageIcoFile + " failed: check credentials.");
                }

                // When _photonAgentService is installed and the icon exists, the icon is copied to
                // LocalPackageIcoFile in the child folder and that path is used. If the icon path
                // already equals the local one, ignoring case, nothing is copied.
                if (_isPhotonAgentServiceInstalled && icfile)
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
                        packageIcoFile = package.LocalPackageIcoFile;
                    }
                }

                // A missing icon is replaced by the path of the running executable.
                if (!icfile)
                {
                    var packageIcofile = Process.GetCurrentProcess().MainModule.FileName;
                    _logManager.WriteWarning("could not find package ico file, passing default as " + packageIcofile);
                    packageIcoFile = packageIcofile;
                }
                
                try
                {
                    Retry.Action(_logManager, 10, 4000 + new Random().Next(1, 2000), true,
                            () => _brisatecContainerService.JitPlayback(
                            package.PackageXml.Links,
                            package.PackageXmlFile,
                            package.ChildMountDir,
                            package.ChildVhdFile,
                            packageIcoFile,
                            sessionid,
                            -1));
                }
                catch
                {
                    // UseJitCalcuated must be cleared before MountChildVhd, which returns early
                    // for JIT packages; ReplayDirectory then replays whatever the mount put into
                    // ChildMountDir.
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
            // Only WebException from ReverseJitPlayback is caught here. Any other exception leaves
            // the method before ReverseDirectory and reaches the caller's TryWarn.
            if (package.UseJitCalcuated)
            {
                try
                {
                    _brisatecContainerService.ReverseJitPlayback(
                        package.PackageXml.Links,
                        package.PackageXmlFile,
                        package.ChildMountDir,
                        package.ChildVhdFile,
                        package.PackageIcoFile);
                }
                catch (System.Net.WebException e)
                {
                    _logManager.WriteDebug($"ReverseJitPlayback exception {e.GetType().Name} {e.Message}");
                }
            }
            // Runs for JIT and regular packages alike; ReverseDirectory skips a directory that
            // does not exist.
            ReverseDirectory(package.ChildMountDir);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ReplayPackagesInBulkFromRoot(List<Package> packages)
        {
            // Distinct removes repeats, because all packages of one DIA share a BulkMountDir.
            var dirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, dirs, ReplayDirectory);
            if (_diaReplayWaitAfter > 0)
                Thread.Sleep(_diaReplayWaitAfter);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ReplayPackagesInBulkFromSubDir(List<Package> packages)
        {
            // Each distinct bulk directory is expanded into its visible mount subdirectories
            // through GetMountDirs, and these are replayed in replay-tuning batches.
            var dirs = packages.Select(x => x.BulkMountDir).Distinct().ToList().SelectMany(GetMountDirs).ToList();
            ForEach(_diaReplayBatchSize, _diaReplayBatchWait, dirs, ReplayDirectory);
            if (_diaReplayWaitAfter > 0)
                Thread.Sleep(_diaReplayWaitAfter);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ReversePackagesInBulk(List<Package> packages)
        {
            // Uses the same subdirectory expansion as the subfolder replay, batched with the
            // reverse tuning.
            var dirs = packages.Select(x => x.BulkMountDir).Distinct().ToList().SelectMany(GetMountDirs).ToList();
            ForEach(_diaReverseBatchSize, _diaReverseBatchWait, dirs, ReverseDirectory);
            if (_diaReverseWaitAfter > 0)
                Thread.Sleep(_diaReverseWaitAfter);
        }

        [Log(Level = MessageLevel.Info, Args = true)]
        protected virtual void ReplayDirectory(string dir)
        {
            if(!Directory.Exists(dir))
            {
                _logManager.WriteDebug("dir does not exist, will not replay");
                return;
            }

            var timer = new Stopwatch();
            timer.Start();

            // The GetSessionLock result is passed as the second argument. The timer measures only
            // the time until ReplayAsync returns.
            _playerExeCommand.ReplayAsync(dir, GetSessionLock());
            timer.Stop();
            // Locked because ForEach may run replays on several threads.
            lock (_replayTimes)
            {
                _replayTimes.Add(new Tuple<string, float>(dir, timer.ElapsedMilliseconds));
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

            // Failures are logged as warnings, so one directory does not stop the rest of a
            // reverse batch.
            TryWarn(() => _playerExeCommand.Reverse(dir, true));
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void HardReverse(bool realLogoff)
        {
            _logManager.WriteDebug(string.Format("realLogoff                 : {0}", realLogoff));
            _logManager.WriteDebug(string.Format("_isMultiUserEnv            : {0}", _isMultiUserEnv));
            _logManager.WriteDebug(string.Format("_isClientServiceInstalled  : {0}", _isClientServiceInstalled));
            _logManager.WriteDebug(string.Format("_isUserSameAsClientService : {0}", _isUserSameAsClientService));

            // The gates run in order. A non-real logoff, a multi-user host, or a
            // Pdusecontainerservice registry value of "1" each skip the reset. After that, if the
            // client service is not installed only the container service is restarted; if it runs
            // as this user nothing happens; otherwise both services are restarted.
            if (!realLogoff)
            {
                _logManager.WriteDebug("realLogoff == false, skipping dia hard reset");
                return;
            }

            if (_isMultiUserEnv)
            {
                _logManager.WriteDebug("_isMultiUserEnv == true, skipping dia hard reset");
                return;
            }

            //Do not do hard reverse if Pdusecontainerservice is set to 1
            string usecontainerservice = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity", "Pdusecontainerservice", RegistryView.Default);
            _logManager.WriteDebug("pdusecontainerservice      : " + usecontainerservice);

            if (usecontainerservice == "1")
            {
                _logManager.WriteDebug("pdusecontainerservice == 1, skipping dia hard reset");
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

        #endregion

        #region ------ support ---------

        [Log]
        protected virtual List<string> GetMountDirs(string bulkMountDir)
        {
            var mountDirs = new List<string>();

            // A missing bulk directory gives an empty list.
            if (!Directory.Exists(bulkMountDir))
                return mountDirs;

            foreach (var mountDir in Directory.GetDirectories(bulkMountDir))
            {
                // Hidden subfolders, and subfolders whose path contains five exclamation marks,
                // are left out.
                if ((new DirectoryInfo(mountDir).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    _logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + mountDir);
                    continue;
                }

                if (mountDir.Contains("!!!!!"))
                {
                    _logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + mountDir);
                    continue;
                }

                // A subfolder whose path contains this fixed marker is replaced by its parent,
                // which is the bulk directory itself; Distinct below collapses the repeats.
                if (mountDir.Contains("2015-03-04UTC14-53-50-797-appdir-1"))
                {
                    mountDirs.Add(Directory.GetParent(mountDir).FullName);
                    continue;
                }

                mountDirs.Add(mountDir);
            }

            mountDirs = mountDirs.Distinct().ToList();

            return mountDirs;
        }

        private bool GetSessionLock()
        {
            // True only on a multi-user host where the user differs from the client service
            // account.
            var sessionlock = _isMultiUserEnv;
            if (_isUserSameAsClientService)
            {
                sessionlock = false;
            }

            return sessionlock;
        }

        #endregion

        #region ------ child vhd ------

        [Log(Level = MessageLevel.Info)]
        protected virtual void MountChildVhd(Package package)
        {
            // An existing mount directory is taken as already mounted, and the mount is skipped.
            // JIT packages are never mounted here.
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

            var timer = new Stopwatch();
            timer.Start();

            if (!Directory.Exists(package.ChildMountDir))
            {
                Directory.CreateDirectory(package.ChildMountDir);
            }

            // The mount is retried with MaxTries and SleepBetweenTriesInMs; the second delegate
            // given to Retry.Action unmounts the child disk.
            Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true,
                () => _vhdExeCommand.Mount(package.ChildVhdFile, package.ChildMountDir, null, null),
                () => _vhdExeCommand.Unmount(package.ChildVhdFile, true, null, null, null));

            timer.Stop();
            // Locked because MountChildVhds may call this from parallel ForEach threads.
            lock (_mountTimes)
            {
                _mountTimes.Add(new Tuple<string, float>(Path.GetFileName(package.ParentVhdFile), timer.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Deletes every hidden top-level subfolder of mountDir with its contents. Visible folders
        /// are kept, and each failed delete is only logged.
        /// </summary>
        [Log(Args = true)]
        protected virtual void DeleteRecycleBin(string mountDir)
        {
            var directories = Directory.GetDirectories(mountDir);
            _logManager.WriteDebug("directories=");
            foreach (var directory in directories)
            {
                _logManager.WriteDebug("   " + directory);
                if ((new DirectoryInfo(directory).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    _logManager.WriteDebug("   deleting hidden directory");
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteDebug("   error attempting to delete hidden directory " + ex.GetType().Name + " " + ex.Message);
                    }
                }
                else
                {
                    _logManager.WriteDebug("   skipping directory");
                }
            }
        }

        /// <summary>
        /// Empties the recycle bin for mountDir through Shell32 with the RecycleFlag values. The
        /// returned result code is not checked; only managed exceptions from the call, such as a
        /// failed DLL load, are logged.
        /// </summary>
        [Log(Args = true)]
        protected virtual void EmptyRecycleBin(string mountDir)
        {
            try
            {
                SHEmptyRecycleBin(IntPtr.Zero, mountDir, RecycleFlag.SHERB_NOCONFIRMATION | RecycleFlag.SHERB_NOPROGRESSUI | RecycleFlag.SHERB_NOSOUND);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("error emptying mount point recycle bin, " + ex.GetType().Name + " " + ex.Message);
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void UnmountChildVhd(Package package)
        {
            // The unmount is attempted only when the child disk file exists. The mount directory
            // is then removed without throwing on failure.
            if (!File.Exists(package.ChildVhdFile))
            {
                _logManager.WriteDebug("child vhd file does not exist, will not unmount");
                return;
            }

            _vhdExeCommand.Unmount(package.ChildVhdFile, true, null, null, null);

            TryDelete(package.ChildMountDir, false);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> MountChildVhdsInBulk(List<Package> packages)
        {
            var successfulPackages = new List<Package>();

            // Packages are grouped by BulkMountDir, that is, by DIA. Each group's directory is
            // deleted and recreated empty, then its children are mounted in batches of
            // _diaMountInBulk per call; for example, 23 children with bulk 10 give calls of 10, 10
            // and 3. A batch whose retries fail is left out of the result as a whole.
            foreach (var kvp in packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList()))
            {
                var timer = new Stopwatch();
                timer.Start();

                var bulkMountDir = kvp.Key;
                var bulkPackages = kvp.Value;

                if (Directory.Exists(bulkMountDir))
                {
                    Directory.Delete(bulkMountDir, true);
                }

                Directory.CreateDirectory(bulkMountDir);

                foreach (var batch in Batch(bulkPackages, _diaMountInBulk))
                {
                    try
                    {
                        Retry.Action(_logManager, 5, 5000, true, 
                            () => _vhdExeCommand.Mount(batch.Select(x => x.ChildVhdFile).ToList(), bulkMountDir, null as string),
                            () =>
                            {
                                foreach (var package in batch)
                                {
                                    _vhdExeCommand.Unmount(package.ChildVhdFile, true, null, null, null);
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

                timer.Stop();
                // No lock is needed here because this loop runs on a single thread.
                _mountTimes.Add(new Tuple<string, float>("bulk : " + bulkMountDir, timer.ElapsedMilliseconds));
            }

            if (_diaMountWaitAfter > 0)
                Thread.Sleep(_diaMountWaitAfter);

            return successfulPackages;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<Package> MountChildVhds(List<Package> packages)
        {
            var successfulPackages = new List<Package>();

            // A mount failure is logged and drops that package from the result. Successes are
            // collected under a lock, since the mount tuning may run this body in parallel.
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
            // Distinct avoids deleting a shared per-DIA folder more than once; folders that are
            // already gone are skipped.
            var dirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();
            foreach (var dir in dirs)
            {
                if (Directory.Exists(dir))
                {
                    TryDelete(dir, false);
                }
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void CreateChildVhd(Package package)
        {
            // An existing child disk is reused, so a child shared between sessions is not
            // recreated.
            if (File.Exists(package.ChildVhdFile))
            {
                _logManager.WriteDebug("child vhd file already exists, will not create");
                return;
            }

            var timer = new Stopwatch();
            timer.Start();

            if (!Directory.Exists(package.ChildVhdDir))
            {
                Directory.CreateDirectory(package.ChildVhdDir);
            }

            // JIT packages get their child from the V3 command and others from the standard
            // command; both are retried with MaxTries.
            if (package.UseJitCalcuated)
            {
                Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () => _vhdExeCommandV3.CreateChild(package.ParentVhdFile, package.ChildVhdFile));
            }
            else
            {
                Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () => _vhdExeCommand.CreateChild(package.ParentVhdFile, package.ChildVhdFile));
            }

            // A missing file after the retries throws, and CreateChildVhds catches that to leave
            // the package out.
            if (!File.Exists(package.ChildVhdFile))
            {
                throw new FileNotFoundException("CreateChildVhd " + package.ChildVhdFile);
            }

            timer.Stop();
            // Locked because CreateChildVhds may run this on several threads.
            lock (_createChildTimes)
            {
                _createChildTimes.Add(new Tuple<string, float>(package.ChildVhdFile, timer.ElapsedMilliseconds));
            }
        }

        [Log]
        protected virtual void DeleteChildVhd(Package package, bool realLogoff)
        {
            // A real logoff removes the whole child folder, including tokens and any local XML and
            // icon copies. Otherwise the child disk file is deleted first, with a failure only
            // warned about, and then the folder as well.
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

            // Uses the create-child tuning. A package whose creation throws is logged and left out
            // of the returned list.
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

                lock (successfulPackages)
                {
                    successfulPackages.Add(package);
                }
            });

            if (_diaCreateChildWaitAfter > 0)
                Thread.Sleep(_diaCreateChildWaitAfter);

            return successfulPackages;
        }

        #endregion

        #region -------- token ---------

        [Log]
        protected virtual int CountUserTokens(Package package)
        {
            if (!Directory.Exists(package.ChildVhdDir))
            {
                _logManager.WriteDebug("child vhd dir does not exist, so usage is 0");
                return 0;
            }

            // Counts every .token file directly in the child folder, one per user SID that still
            // uses it.
            return Directory.GetFiles(package.ChildVhdDir, "*.token", SearchOption.TopDirectoryOnly).Length;
        }

        [Log]
        protected virtual void WriteUserToken(Package package)
        {
            // The token is an empty file; only its existence and name matter to CountUserTokens.
            if (File.Exists(package.UserTokenFile))
            {
                File.Delete(package.UserTokenFile);
            }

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

        #endregion

        #region ------- misc ------

        [Log]
        protected virtual void LogonReport()
        {
            // Range is max minus min, in seconds. DefaultIfEmpty makes an empty list give 0.
            Func<List<Tuple<string, float>>, float> Range = data =>
            {
                var max = data.Select(x => x.Item2).DefaultIfEmpty().Max();
                var min = data.Select(x => x.Item2).DefaultIfEmpty().Min();
                return (max - min) / 1000.0f;
            };

            // Variance here is the average as a percentage of the range; for example, an average
            // of 2 s over a range of 4 s gives 50%.
            Func<float, float, float> Variance = (average, range) =>
            {
                return (average / range) * 100.0f;
            };

            Action<List<Tuple<string, float>>, string> SummaryReport = (data, name) =>
            {
                var sum = SumInSeconds(data);
                var average = AverageInSeconds(data);
                var range = Range(data);
                var variance = Variance(average, range);

                _logManager.WriteDebug($"   {name} :");
                _logManager.WriteDebug(string.Format("      sum      : {0:0.000}s", sum));
                _logManager.WriteDebug(string.Format("      average  : {0:0.000}s", average));
                _logManager.WriteDebug(string.Format("      range    : {0:0.000}s", range));
                _logManager.WriteDebug(string.Format("      variance : {0:0.000}%", variance));
            };

            Action<List<Tuple<string, float>>, string> RawReport = (data, name) =>
            {
                _logManager.WriteDebug($"   {name} :");
                foreach (var kv in data)
                {
                    _logManager.WriteDebug(string.Format("      {0:0.000}s   {1} ", kv.Item2 / 1000.0f, kv.Item1));
                }
            };

            _logManager.WriteDebug("Summary:");
            // These lists hold only entries added during this run's logon steps.
            SummaryReport(_createChildTimes, "create child");
            SummaryReport(_mountTimes, "mount       ");
            SummaryReport(_replayTimes, "replay      ");
            _logManager.WriteDebug("");
            _logManager.WriteDebug(string.Format("   logon dias time : {0:0.000}s", _logonDiasTime / 1000.0f));

            _logManager.WriteDebug("Raw:");
            RawReport(_createChildTimes, "create child");
            RawReport(_mountTimes, "mount       ");
            RawReport(_replayTimes, "replay      ");
        }

        [Log]
        protected virtual void LockPackage(Package package, Action action)
        {
            try
            {
                // The Global\ prefix makes the mutex visible across sessions, so users in other
                // sessions wait on the same package, which is identified by its parent path hash.
                // The wait limit is 900000 ms (15 minutes). A TimeoutException is logged and not
                // rethrown.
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
            // Downloads the configured ini into a GUID-named file in a temp subfolder, so each
            // launch gets its own file. If the Exists check fails or finds nothing, no copy is
            // made, but the path is still passed on.
            var aac = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");
            if (!Directory.Exists(aac))
            {
                Directory.CreateDirectory(aac);
            }
            var tmpIni = Path.Combine(aac, Guid.NewGuid() + ".ini");
            var initFileExists = false;
            try
            {
                initFileExists = _fileSystem.File.Exists(_settingsManager.Ini);
            }
            catch
            {
                _logManager.WriteDebug("Calling Exists for " + _settingsManager.Ini + " failed: check credentials.");
            }
            if (initFileExists)
                _fileSystem.File.Download(_settingsManager.Ini, tmpIni, true);

            var exe = _appPaths.ProfileUnityNetClientExe;
            // The child run is told to run this module at logon in async mode with the same filter
            // results and portability uid, which sends it into the first branch of Logon.
            var args = "/LogPerModule False /Mode Logon /Module FlexAppDIA /AsyncModule True /FilterResults " + _settingsManager.FilterResults + " /PortabilityUid " + _settingsManager.PortabilityUid + " /Ini \"" +
                       tmpIni + "\"";

            _logManager.WriteDebug("exe  : " + exe);
            _logManager.WriteDebug("args : " + args);

            _commandLineManager.RunAsync(exe, args);
        }

        #endregion

        #endregion

        #region [ protected methods void ]

        [Log(Args = true)]
        protected virtual void HideAndSetDirectoryPermissions(string directory)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            var di = new DirectoryInfo(directory);

            // The hidden attribute is added only when it is not already set.
            if ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                _logManager.WriteDebug("hiding directory");
                di.Attributes |= FileAttributes.Hidden;
            }

            _logManager.WriteDebug("setting directory permissions");
            var dSecurity = di.GetAccessControl();
            var builtinUsers = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            // Grants Built-in Users full control that is inherited by subfolders and files but,
            // being InheritOnly, does not apply to the directory itself. The rule is added to the
            // existing ACL.
            dSecurity.AddAccessRule(new FileSystemAccessRule(builtinUsers, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
            di.SetAccessControl(dSecurity);
        }

        [Log(Args = true)]
        protected virtual void TryDelete(string directory, bool throwError)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }

            // Deletion is retried with MaxTries and the standard pause. Success is judged
            // afterwards by whether the directory still exists: a leftover directory is warned
            // about, and an exception is thrown only when throwError is set.
            Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, false,
                () =>
                {
                    if (Directory.Exists(directory))
                    {
                        Directory.Delete(directory, true);
                    }
                });

            if (Directory.Exists(directory))
            {
                _logManager.WriteWarning("unable to delete dir max tries exceeded");
                if (throwError)
                {
                    throw new Exception("unable to delete directory " + directory);
                }
            }
        }

        /// <summary>
        /// Runs the action and discards any exception it throws.
        /// </summary>
        private void TryEat(Action action)
        {
            try
            {
                action();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the action and logs any exception as a warning with its type name and message, so
        /// teardown continues.
        /// </summary>
        private void TryWarn(Action action)
        {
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
            if (!File.Exists(file))
            {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            try
            {
                // Walks configuration, applicationSettings and JitCut.Properties.Settings down to
                // the setting named Validate; First throws when any level is missing, and the
                // catch logs it. The value is written with bool.ToString, so it becomes True or
                // False. The file is saved even when no value element was found.
                var xml = XDocument.Load(file);
                var settings = xml
                                .Descendants("configuration").First()
                                .Descendants("applicationSettings").First()
                                .Descendants("JitCut.Properties.Settings").First()
                                .Descendants("setting").First(x =>
                                                                    {
                                                                        var attribute = x.Attribute("name");
                                                                        return attribute != null && attribute.Value == "Validate";
                                                                    })
                                                                    .Descendants("value").FirstOrDefault();

                if (settings != null) settings.Value = validate.ToString();
                xml.Save(file);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("a problem occured setting the jitcutconfig file=" + file);
                _logManager.WriteWarning(ex);
            }
        }

        #endregion

        #region [ protected methods private static ]

        /// <summary>
        /// Groups items by their index divided by size, keeping order; for example, 5 items with
        /// size 2 give [0,1], [2,3], [4].
        /// </summary>
        private static List<List<T>> Batch<T>(IEnumerable<T> source, int size)
        {
            return
                source.Select((item, inx) => new { item, inx })
                    .GroupBy(x => x.inx / size)
                    .Select(g => g.Select(x => x.item).ToList())
                    .ToList();
        }

        #endregion

        #region [ protected methods private void ]

        /// <summary>
        /// A negative batch size runs the items one by one on the calling thread, and 0 runs them
        /// all with Parallel.ForEach. A size N runs groups of N in parallel, one group after
        /// another, sleeping batchwait ms after every group, the last one included.
        /// </summary>
        private void ForEach<TSource>(int batchsize, int batchwait, IEnumerable<TSource> source, Action<TSource> body)
        {
            if (batchsize < 0)
            {
                foreach (var item in source)
                {
                    body(item);
                }
            }
            else if (batchsize == 0)
            {
                Parallel.ForEach(source, body);
            }
            else
            {
                foreach (var items in Batch(source, batchsize))
                {
                    Parallel.ForEach(items, body);

                    if (batchwait > 0)
                        Thread.Sleep(batchwait);
                }
            }
        }

        /// <summary>
        /// Parses ";"-separated key=value entries after lowercasing, for the keys bulk, batchsize,
        /// batchwait and waitafter. A missing key or an unparsable number keeps -9999, a later
        /// duplicate overrides an earlier one, and unknown keys are ignored. Entries are not
        /// trimmed, so " batchsize=4" with a leading space is ignored. For example,
        /// "BatchSize=4;BatchWait=250" gives -9999, 4, 250, -9999.
        /// </summary>
        private void TranslateTuning(string tuning, out int bulk, out int batchsize, out int batchwait, out int waitafter)
        {
            //defaults
            bulk = -9999;
            batchsize = -9999;
            batchwait = -9999;
            waitafter = -9999;

            try
            {
                if (string.IsNullOrEmpty(tuning))
                    return;

                tuning = tuning.ToLowerInvariant();

                var tmp = tuning.Split(new string[] {";"}, StringSplitOptions.RemoveEmptyEntries);
                if (tmp.Length == 0)
                    return;

                foreach (var t in tmp)
                {
                    if (t.StartsWith("bulk="))
                    {
                        int tmpbulk;
                        if (int.TryParse(t.Replace("bulk=", ""), out tmpbulk))
                        {
                            bulk = tmpbulk;
                        }
                    }
                    else if (t.StartsWith("batchsize="))
                    {
                        int tmpbatchsize;
                        if (int.TryParse(t.Replace("batchsize=", ""), out tmpbatchsize))
                        {
                            batchsize = tmpbatchsize;
                        }
                    }
                    else if (t.StartsWith("batchwait="))
                    {
                        int tmpbatchwait;
                        if (int.TryParse(t.Replace("batchwait=", ""), out tmpbatchwait))
                        {
                            batchwait = tmpbatchwait;
                        }
                    }
                    else if (t.StartsWith("waitafter="))
                    {
                        int tmpbatchwaitafter;
                        if (int.TryParse(t.Replace("waitafter=", ""), out tmpbatchwaitafter))
                        {
                            waitafter = tmpbatchwaitafter;
                        }
                    }
                }
            }
            catch
            {
                //something is wrong with tuning data. just use the defaults
            }
        }

        #endregion

        #region [ internal methods ]

        /// <summary>
        /// Sums the milliseconds and converts them to seconds; an empty list gives 0, and [1500,
        /// 2500] gives 4.0.
        /// </summary>
        internal static float SumInSeconds(List<Tuple<string, float>> data)
        {
            return data.Select(x => x.Item2).DefaultIfEmpty().Sum() / 1000.0f;
        }

        /// <summary>
        /// DefaultIfEmpty stops Average from throwing on an empty list and makes it give 0; [1500,
        /// 2500] gives 2.0.
        /// </summary>
        internal static float AverageInSeconds(List<Tuple<string, float>> data)
        {
            return data.Select(x => x.Item2).DefaultIfEmpty().Average() / 1000.0f;
        }

        #endregion
    }
}
