using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public class FlexAppDiaModule_Latest : IFlexAppDiaModule_Latest
    {
        private readonly IAppPaths _appPaths;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IEnvironmentSettingManager _environmentSettingManager;
        private readonly IFileAssociationManager _fileAssociationManager;
        private readonly IFlexAppDiaShortcutManager _flexAppDiaShortcutManager;
        private readonly IHashManager _hashManager;
        private readonly ILockManager _lockManager;
        private readonly ILogManager _logManager;
        private readonly IPackageManager _packageManager;
        private readonly IPrintManager _printManager;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly IReplayManager _replayManager;
        private readonly IShadowManager _shadowManager;
        private readonly IUserTokenManager _userTokenManager;
        private readonly IVhdManager _vhdManager;
        private readonly string _sourceTitle = "ProfileUnity Client.Net DIA";

        // Logon and Logoff replace these with the client's settings. The FlexApp tool runs with
        // these values, which are the client's defaults.
        private bool _enableCloaking;
        private bool _enableCacheThrottle;
        private int _flexAppVhdMountTimeoutMs = 60000;
        private int _flexAppBulkMountMaxGroupSize = 10;
        private bool _applicationPreservationMode;
        private int _maxTries = 3;
        private int _sleepBetweenTriesMs = 1000;
        private Action<string, string, EventLogEntryType> _logToEventLog;

        public FlexAppDiaModule_Latest(
            IAppPaths appPaths,
            IBrisatecContainerService brisatecContainerService,
            IEnvironmentSettingManager environmentSettingManager,
            IFileAssociationManager fileAssociationManager,
            IFlexAppDiaShortcutManager flexAppDiaShortcutManager,
            IHashManager hashManager,
            ILockManager lockManager,
            ILogManager logManager,
            IPackageManager packageManager,
            IPrintManager printManager,
            IProuNetClientService prouNetClientService,
            IReplayManager replayManager,
            IShadowManager shadowManager,
            IUserTokenManager userTokenManager,
            IVhdManager vhdManager)
        {
            _appPaths = appPaths;
            _brisatecContainerService = brisatecContainerService;
            _environmentSettingManager = environmentSettingManager;
            _fileAssociationManager = fileAssociationManager;
            _flexAppDiaShortcutManager = flexAppDiaShortcutManager;
            _hashManager = hashManager;
            _lockManager = lockManager;
            _logManager = logManager;
            _packageManager = packageManager;
            _printManager = printManager;
            _prouNetClientService = prouNetClientService;
            _replayManager = replayManager;
            _shadowManager = shadowManager;
            _userTokenManager = userTokenManager;
            _vhdManager = vhdManager;
            // Without the client's event log the tool reports failed packages in its log.
            _logToEventLog = (message, sourceTitle, entryType) => _logManager.WriteError(message);
        }

        /// <summary>
        /// Sign-in processing runs only when asyncModule is set and at least one entry passes its
        /// filter. Errors thrown during processing go to the handle callback instead of
        /// propagating.
        /// </summary>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking,
            bool enableCacheThrottle, Filter cacheThrottleFilter, decimal cacheThrottleTarget, bool asyncModule,
            int flexAppVhdMountTimeoutMs, bool nonJitCutReplayInBulk, bool nonJitCutReplayInParallel,
            int flexAppBulkMountMaxGroupSize, bool applicationPreservationMode,
            Func<Model.Module, Action, bool> handle, Action<string, string, EventLogEntryType> logToEventLog,
            Func<Filter, bool> filter, int maxTries, int sleepBetweenTriesMs)
        {
            SetRunSettings(enableCloaking, enableCacheThrottle, flexAppVhdMountTimeoutMs, flexAppBulkMountMaxGroupSize, applicationPreservationMode, maxTries, sleepBetweenTriesMs);
            _logToEventLog = logToEventLog;
            if (ShouldProcessingBePerformed(flexAppDias, filter) && asyncModule)
            {
                handle(Model.Module.FlexAppDIA, () => { ProcessLogon(flexAppDias, iniFileNameAndPathHash, cacheThrottleFilter, cacheThrottleTarget, filter); });
            }
        }

        /// <summary>
        /// Unlike Logon, sign-out does not check asyncModule. It needs only one entry that passes
        /// its filter.
        /// </summary>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking,
            bool enableCacheThrottle, int flexAppVhdMountTimeoutMs, int flexAppBulkMountMaxGroupSize,
            Func<Model.Module, Action, bool> handle, Func<Filter, bool> filter, int maxTries, int sleepBetweenTriesMs)
        {
            SetRunSettings(enableCloaking, enableCacheThrottle, flexAppVhdMountTimeoutMs, flexAppBulkMountMaxGroupSize, false, maxTries, sleepBetweenTriesMs);
            if (ShouldProcessingBePerformed(flexAppDias, filter))
            {
                handle(Model.Module.FlexAppDIA, () => { ProcessLogoff(flexAppDias, iniFileNameAndPathHash, filter); });
            }
        }

        /// <summary>
        /// Deletes the local file cache (child folder) of the package with this parent disk hash,
        /// or of every package when hash is empty. Each folder is deleted under its package lock.
        /// </summary>
        [Log(Args = true)]
        public virtual void ClearCache(string hash)
        {
            var folder = _appPaths.FlexAppDiaTempChildVhdFolder;
            var hashes = !string.IsNullOrEmpty(hash)
                ? new List<string> { hash }
                : Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName).ToList() : new List<string>();
            _lockManager.Lock(hashes, out var mutexes, out var lockedHashes, out var failedHashes);
            try
            {
                foreach (var lockedHash in lockedHashes)
                {
                    var dir = Path.Combine(folder, lockedHash);
                    _logManager.WriteDebug($"deleting cache dir '{dir}'");
                    if (Directory.Exists(dir))
                    {
                        Directory.Delete(dir, true);
                    }
                }
            }
            finally
            {
                _lockManager.Unlock(lockedHashes, mutexes);
            }
        }

        [Log]
        public virtual void ClearShadowCache()
        {
            _shadowManager.ClearShadowCache();
        }

        /// <summary>
        /// The packages of every user's token on this machine, one per parent disk.
        /// </summary>
        [Log]
        public virtual List<PuncPackage> GetPackagesInstalledForAnyone()
        {
            var packages = new List<PuncPackage>();
            foreach (var token in _userTokenManager.GetAllUserTokens())
            {
                try
                {
                    var package = _userTokenManager.Get(token);
                    if (package != null)
                        packages.Add(package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to read token '{token}', error '{e.GetType().Name}' '{e.Message}', skipping");
                }
            }
            return packages.GroupBy(x => x.ParentDiskFileRemote).Select(g => g.First()).ToList();
        }

        [Log(Args = true)]
        public virtual PuncPackage GetPackage(string path, bool jitCut)
        {
            return GetPackages(new List<string> { path }, jitCut).First();
        }

        /// <summary>
        /// Each path becomes a package of one FlexApp DIA, translated as at sign-in. Their bulk
        /// mount folders sit under the hash of the joined paths.
        /// </summary>
        [Log(Args = true)]
        public virtual List<PuncPackage> GetPackages(List<string> paths, bool jitCut)
        {
            var flexAppDia = new FlexAppDia();
            foreach (var path in paths)
            {
                flexAppDia.FlexAppPackages.Add(new FlexAppDiasToFlexAppPackages
                {
                    UseJit = jitCut,
                    FlexAppPackage = new FlexAppPackage
                    {
                        VhdPath = Path.GetDirectoryName(path),
                        VhdName = Path.GetFileName(path)
                    }
                });
            }
            return LoadPackages(new List<FlexAppDia> { flexAppDia }, _hashManager.HashString(string.Join(";", paths)), false);
        }

        [Log]
        public virtual void Install(List<PuncPackage> packages)
        {
            Playback(packages, _environmentSettingManager.Load(_enableCloaking));
        }

        [Log]
        public virtual void Uninstall(List<PuncPackage> packages)
        {
            Reverse(packages, true);
        }

        /// <summary>
        /// Replays the packages as jitcuts into the given session.
        /// </summary>
        [Log]
        public virtual void DaveJitCutInstall(List<string> paths, int sessionId)
        {
            var packages = GetPackages(paths, true);
            var loaded = _environmentSettingManager.Load(_enableCloaking);
            var environmentSetting = new EnvironmentSetting(loaded.IsMultiUserEnv, loaded.IsClientServiceInstalled,
                loaded.IsUserSameAsClientService, sessionId, loaded.IsContainerServiceRunning,
                loaded.IsPhotonAgentServiceInstalled, loaded.SessionLock);
            Playback(packages, environmentSetting);
        }

        private void SetRunSettings(bool enableCloaking, bool enableCacheThrottle, int flexAppVhdMountTimeoutMs, int flexAppBulkMountMaxGroupSize, bool applicationPreservationMode, int maxTries, int sleepBetweenTriesMs)
        {
            _enableCloaking = enableCloaking;
            _enableCacheThrottle = enableCacheThrottle;
            _flexAppVhdMountTimeoutMs = flexAppVhdMountTimeoutMs;
            _flexAppBulkMountMaxGroupSize = flexAppBulkMountMaxGroupSize;
            _applicationPreservationMode = applicationPreservationMode;
            _maxTries = maxTries;
            _sleepBetweenTriesMs = sleepBetweenTriesMs;
        }

        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias, Func<Filter, bool> filter)
        {
            // Filters are evaluated here and again in Filter, so a filter whose result changes
            // between the two calls can yield an empty filterTrue.
            return flexAppDias.Any(x => filter(x.Filter));
        }

        [Log]
        protected virtual void ProcessLogon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, Filter cacheThrottleFilter, decimal cacheThrottleTarget, Func<Filter, bool> filter)
        {
            Filter(flexAppDias, filter, out var filterTrue, out var filterFalse);
            var environmentSetting = _environmentSettingManager.Load(_enableCloaking);
            var packages = LoadPackages(filterTrue, iniFileNameAndPathHash, false);
            // ToList snapshots the matches first, because removing from the list while enumerating
            // it directly would throw. This removal is also what lets the shortcut steps read
            // PackageXml without a null check.
            foreach (var package in packages.Where(package => package.PackageXml == null).ToList())
            {
                _logToEventLog($"Failed to playback package: missing xml data ({package.XmlFileRemote})", _sourceTitle, EventLogEntryType.Error);
                packages.Remove(package);
            }
            if (_enableCacheThrottle && filter(cacheThrottleFilter))
            {
                _brisatecContainerService.SetThrottleTarget(cacheThrottleTarget, environmentSetting.SessionId);
            }
            var playbackNew = Playback(packages, environmentSetting);
            AddShortcutsToValidList(playbackNew);
            // Marked shortcuts are deleted only when the agent service is not installed and
            // the current user is not the same as the client service account.
            if (!environmentSetting.IsPhotonAgentServiceInstalled && !_prouNetClientService.IsUserSameAsService())
            {
                DeleteMarkedShortcutsNotOnValidList();
            }
            // Validation runs on a background thread that is not awaited.
            ValidateShortcuts(playbackNew);
        }

        /// <summary>
        /// Installs the packages not yet installed for this user, under their package locks, and
        /// returns the packages newly played back that were not yet on the machine.
        /// </summary>
        [Log]
        protected virtual List<PuncPackage> Playback(List<PuncPackage> packages, EnvironmentSetting environmentSetting)
        {
            var mutexes = new List<Mutex>();
            var packagesPlaybackToken = new List<PuncPackage>();
            try
            {
                // Only the packages returned in packagesPlaybackToken go on through playback. The
                // finally block unlocks that same list with the same mutexes.
                _lockManager.Lock(packages, out mutexes, out packagesPlaybackToken, out var packagesFailedToLock);
                var playbackNew = packagesPlaybackToken;
                // Packages the user already has a token for are dropped entirely. Nothing is
                // replayed or recreated for them.
                var playbackNewAlreadyInstalled = _userTokenManager.IsInstalledForUser(playbackNew);
                playbackNew = playbackNew.Except(playbackNewAlreadyInstalled).ToList();
                // Packages another session already installed on the machine only need a replay and
                // a user token. Packages not on the machine also need folders, shadows and
                // children, and for non-JitCut packages a mount.
                var playbackNewAlreadyOnMachine = _userTokenManager.IsInstalledOnMachine(playbackNew);
                var playbackNewAlreadyOnMachineJitCut = playbackNewAlreadyOnMachine.Where(x => x.UseJitCalculated).ToList();
                var playbackNewAlreadyOnMachineNonJitCut = playbackNewAlreadyOnMachine.Where(x => !x.UseJitCalculated).ToList();
                playbackNew = playbackNew.Except(playbackNewAlreadyOnMachine).ToList();
                var playbackNewNotOnMachineJitCut = playbackNew.Where(x => x.UseJitCalculated).ToList();
                var playbackNewNotOnMachineNonJitCut = playbackNew.Where(x => !x.UseJitCalculated).ToList();
                _printManager.FullPrint(playbackNewAlreadyOnMachineJitCut, "already installed on machine jitcut packages");
                _printManager.FullPrint(playbackNewAlreadyOnMachineNonJitCut, "already installed on machine non jitcut packages");
                _printManager.FullPrint(playbackNewNotOnMachineJitCut, "jitcut packages");
                _printManager.FullPrint(playbackNewNotOnMachineNonJitCut, "non jitcut packages");
                InstallAlreadyOnMachineJitCut(playbackNewAlreadyOnMachineJitCut, environmentSetting, out var playbackNewAlreadyOnMachineJitCutFailed);
                // A JitCut package that failed has already been rolled back. It is then retried
                // through the non-JitCut path, so only failures of that second attempt are logged
                // as errors.
                playbackNewAlreadyOnMachineNonJitCut.AddRange(playbackNewAlreadyOnMachineJitCutFailed);
                InstallAlreadyOnMachineNonJitCut(playbackNewAlreadyOnMachineNonJitCut, environmentSetting, out var playbackNewAlreadyOnMachineNonJitCutFailed);
                foreach (var package in playbackNewAlreadyOnMachineNonJitCutFailed)
                {
                    var displayName = package.PackageXml == null ? package.XmlFileLocal : package.PackageXml.DisplayName;
                    _logToEventLog($"Failed to playback package: {displayName} [005]", _sourceTitle, EventLogEntryType.Error);
                }
                InstallJitCut(playbackNewNotOnMachineJitCut, environmentSetting, out var playbackNewNotOnMachineJitCutFailed);
                playbackNewNotOnMachineNonJitCut.AddRange(playbackNewNotOnMachineJitCutFailed);
                InstallNonJitCut(playbackNewNotOnMachineNonJitCut, environmentSetting, out var playbackNewNotOnMachineNonJitCutFailed);
                foreach (var package in playbackNewNotOnMachineNonJitCutFailed)
                {
                    var displayName = package.PackageXml == null ? package.XmlFileLocal : package.PackageXml.DisplayName;
                    _logToEventLog($"Failed to playback package: {displayName} [010]", _sourceTitle, EventLogEntryType.Error);
                }
                // Packages that failed on both paths are excluded so their shortcuts are neither
                // registered as valid nor validated.
                playbackNew = playbackNew.Except(playbackNewNotOnMachineNonJitCutFailed).ToList();
                _fileAssociationManager.Associate(playbackNew);
                ReportManager.Report(_logManager);
                return playbackNew;
            }
            finally
            {
                _lockManager.Unlock(packagesPlaybackToken, mutexes);
            }
        }

        /// <summary>
        /// This starts a BackgroundWorker and returns at once. Its results only reach the event
        /// log, and exceptions in DoWork are not observed here.
        /// </summary>
        private void ValidateShortcuts(List<PuncPackage> packages)
        {
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(delegate (object o, System.ComponentModel.DoWorkEventArgs e)
                {
                    List<PuncPackage> packageList = e.Argument as List<PuncPackage>;

                    if (packageList != null)
                    {
                        foreach (PuncPackage package in packageList)
                        {
                            if (package.PackageXml == null)
                            {
                                _logToEventLog($"Could not read xml data: {package.XmlFileRemote}", _sourceTitle, EventLogEntryType.Error);
                            }
                            else
                            {
                                string message = $"Shortcuts are missing or invalid for {package.PackageXml.DisplayName}:\n";

                                // Links with an empty Target are skipped. The target check is
                                // skipped for packages using raw JIT, whose targets need not exist
                                // as files.
                                foreach (var link in package.PackageXml.Links.Where(link => !string.IsNullOrEmpty(link.Target)).ToList())
                                {
                                    if (!File.Exists(link.Location))
                                    {
                                        message = $"{message}     Shortcut is missing ({link.Location})\n";
                                    }
                                    else if (!package.UseJitRaw && !File.Exists(link.Target))
                                    {
                                        message = $"{message}     Shortcut target application is missing ({link.Target})\n";
                                    }
                                }

                                _logToEventLog(message, _sourceTitle, EventLogEntryType.Error);
                            }
                        }
                    }
                });
            bw.RunWorkerAsync(packages);
        }

        [Log]
        protected virtual void ProcessLogoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, Func<Filter, bool> filter)
        {
            Filter(flexAppDias, filter, out var filterTrue, out var filterFalse);
            var packages = LoadPackages(filterTrue, iniFileNameAndPathHash, true);
            Reverse(packages, false);
            // The valid-target list is cleared for this user regardless of which packages were
            // removed.
            RemoveShortcutsFromValidList();
        }

        /// <summary>
        /// Removes this user's install of the packages. fakeLogoff is passed to the shadow removal:
        /// true unless the user is signing out.
        /// </summary>
        [Log]
        protected virtual void Reverse(List<PuncPackage> packages, bool fakeLogoff)
        {
            var mutexes = new List<Mutex>();
            var packagesPlaybackToken = new List<PuncPackage>();
            try
            {
                _lockManager.Lock(packages, out mutexes, out packagesPlaybackToken, out var packagesFailedToLock);
                // A token Count above 1 means other users also hold this package. For those
                // packages only this user's token is removed, and the shared replay, mounts,
                // shadows and folders stay in place.
                var packagesPlaybackTokenPresentOnOtherUsers = packagesPlaybackToken.Where(x => _userTokenManager.Count(x) > 1).ToList();
                var packagesPlaybackTokenPresentOnOnlyCurrentUser = packagesPlaybackToken.Except(packagesPlaybackTokenPresentOnOtherUsers).ToList();
                var packagesPlaybackTokenPresentOnOtherUsersJitCut = packagesPlaybackTokenPresentOnOtherUsers.Where(x => x.UseJitCalculated).ToList();
                var packagesPlaybackTokenPresentOnOtherUsersNonJitCut = packagesPlaybackTokenPresentOnOtherUsers.Where(x => !x.UseJitCalculated).ToList();
                var packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut = packagesPlaybackTokenPresentOnOnlyCurrentUser.Where(x => x.UseJitCalculated).ToList();
                var packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut = packagesPlaybackTokenPresentOnOnlyCurrentUser.Where(x => !x.UseJitCalculated).ToList();
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOtherUsersJitCut, "multi install jitcut packages");
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOtherUsersNonJitCut, "multi install non jitcut packages");
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut, "single install jitcut packages");
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut, "single install non jitcut packages");
                UninstallAlreadyOnMachine(packagesPlaybackTokenPresentOnOtherUsersJitCut);
                UninstallAlreadyOnMachine(packagesPlaybackTokenPresentOnOtherUsersNonJitCut);
                UninstallJitCut(packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut, fakeLogoff);
                UninstallNonJitCut(packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut, fakeLogoff);
                // Bulk mount folders are removed only for packages this user held alone, after
                // they have been unmounted.
                DeleteBulkMountFolders(packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut);
                DeleteBulkMountFolders(packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut);
            }
            finally
            {
                _lockManager.Unlock(packagesPlaybackToken, mutexes);
            }
        }

        [Log]
        protected virtual void Filter(IList<FlexAppDia> flexAppDias, Func<Filter, bool> filter, out List<FlexAppDia> filterTrue, out List<FlexAppDia> filterFalse)
        {
            filterTrue = flexAppDias.Where(x => filter(x.Filter)).ToList();
            filterFalse = flexAppDias.Except(filterTrue).ToList();
            _printManager.QuickPrint(filterFalse, "skipping filter == false entries");
        }

        [Log]
        protected virtual List<PuncPackage> LoadPackages(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool isLogoff)
        {
            return _packageManager.Translate(flexAppDias, iniFileNameAndPathHash, isLogoff, _enableCloaking, _enableCacheThrottle, _flexAppVhdMountTimeoutMs, _flexAppBulkMountMaxGroupSize, _maxTries, _sleepBetweenTriesMs);
        }

        /// <summary>
        /// Already-on-machine packages skip folder, shadow and child creation. On failure only the
        /// user token is deleted and machine state is left untouched.
        /// </summary>
        [Log]
        protected virtual void InstallAlreadyOnMachineJitCut(List<PuncPackage> packages, EnvironmentSetting environmentSetting, out List<PuncPackage> failedPackages)
        {
            failedPackages = new List<PuncPackage>();
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            try
            {
                // Each step narrows packages through ref, so later steps see only survivors.
                ReplayJitCut(ref packages, environmentSetting, failedPackages);
                CreateUserToken(ref packages, failedPackages);
            }
            finally
            {
                UninstallAlreadyOnMachine(failedPackages.Distinct().ToList());
            }
        }

        [Log]
        protected virtual void InstallAlreadyOnMachineNonJitCut(List<PuncPackage> packages, EnvironmentSetting environmentSetting, out List<PuncPackage> failedPackages)
        {
            failedPackages = new List<PuncPackage>();
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            try
            {
                ReplayNonJitCut(ref packages, environmentSetting, failedPackages);
                CreateUserToken(ref packages, failedPackages);
            }
            finally
            {
                UninstallAlreadyOnMachine(failedPackages.Distinct().ToList());
            }
        }

        [Log]
        protected virtual void UninstallAlreadyOnMachine(List<PuncPackage> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            DeleteUserToken(packages);
        }

        /// <summary>
        /// The JitCut path downloads icons and creates fast children without mounting them. The
        /// non-JitCut path mounts children before replay.
        /// </summary>
        [Log]
        protected virtual void InstallJitCut(List<PuncPackage> packages, EnvironmentSetting environmentSetting, out List<PuncPackage> failedPackages)
        {
            failedPackages = new List<PuncPackage>();
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            try
            {
                CreateFolders(packages);
                DownloadIcos(packages);
                CreateShadows(ref packages, environmentSetting, failedPackages);
                CreateChildren(ref packages, failedPackages, true);
                ReplayJitCut(ref packages, environmentSetting, failedPackages);
                // Pre-cache requests add nothing to failedPackages, so a cache error cannot roll
                // back an otherwise installed package.
                AccessCachedBlocks(packages, environmentSetting);
                CreateUserToken(ref packages, failedPackages);
            }
            finally
            {
                // Rollback runs in the reverse order of install. Each call receives the full failed
                // list, even for steps a package never reached.
                UninstallJitCut(failedPackages.Distinct().ToList(), true);
            }
        }

        [Log]
        protected virtual void UninstallJitCut(List<PuncPackage> packages, bool fakeLogoff)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            // The token is deleted first, so a partly removed package is no longer counted as
            // installed for this user.
            DeleteUserToken(packages);
            _replayManager.ReverseJitCut(packages, false);
            _vhdManager.UnmountChildren(packages, false);
            _vhdManager.DeleteChildren(packages, _maxTries, _sleepBetweenTriesMs);
            DeleteShadows(packages, fakeLogoff);
            _packageManager.DeleteFolders(packages);
        }

        [Log]
        protected virtual void InstallNonJitCut(List<PuncPackage> packages, EnvironmentSetting environmentSetting, out List<PuncPackage> failedPackages)
        {
            failedPackages = new List<PuncPackage>();
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            try
            {
                CreateFolders(packages);
                CreateShadows(ref packages, environmentSetting, failedPackages);
                CreateChildren(ref packages, failedPackages, false);
                // Mount failures are removed before replay, so only mounted children get replayed.
                MountChildren(ref packages, failedPackages);
                ReplayNonJitCut(ref packages, environmentSetting, failedPackages);
                AccessCachedBlocks(packages, environmentSetting);
                CreateUserToken(ref packages, failedPackages);
            }
            finally
            {
                UninstallNonJitCut(failedPackages.Distinct().ToList(), true);
            }
        }

        [Log]
        protected virtual void UninstallNonJitCut(List<PuncPackage> packages, bool fakeLogoff)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            DeleteUserToken(packages);
            // Non-JitCut replay is reversed before its children are unmounted, matching the
            // reverse of the install order.
            _replayManager.ReverseNonJitCut(packages, false);
            _vhdManager.UnmountChildren(packages, false);
            _vhdManager.DeleteChildren(packages, _maxTries, _sleepBetweenTriesMs);
            DeleteShadows(packages, fakeLogoff);
            _packageManager.DeleteFolders(packages);
        }

        [Log]
        protected virtual void DownloadIcos(List<PuncPackage> packages)
        {
            _packageManager.DownloadIcos(packages, _maxTries, _sleepBetweenTriesMs);
        }

        [Log]
        protected virtual void CreateFolders(List<PuncPackage> packages)
        {
            _packageManager.CreateFolders(packages);
        }

        [Log]
        protected virtual void DeleteBulkMountFolders(List<PuncPackage> packages)
        {
            _packageManager.DeleteBulkMountFolders(packages);
        }

        protected virtual List<PuncPackage> GetShadows(List<PuncPackage> packages)
        {
            // Shadows exist only for cache-mode, cloud or VHDX-O packages. DeleteShadows applies
            // the same rule, so create and delete stay symmetric.
            return packages.Where(x => x.UseCacheMode || x.IsCloud || x.IsVhdxO).ToList();
        }

        /// <summary>
        /// Asks the container service to pre-cache the package's blocks: all of them in cache-all
        /// mode, else the xml's pre-cache list when predictive block caching is on.
        /// </summary>
        [Log]
        protected virtual void AccessCachedBlocks(List<PuncPackage> packages, EnvironmentSetting environmentSetting)
        {
            foreach (var package in packages.Where(x => x.UseCacheAllMode || (x.PredictiveBlockCaching && !string.IsNullOrEmpty((x.PackageXml as PackageXmlV2)?.PreCacheBlocks))))
            {
                try
                {
                    ReportManager.TimeAction(ReportManager.GetCacheBlocks, package.ParentDiskFileLocal, () =>
                    {
                        _brisatecContainerService.SendCacheRequest(package.UseCacheAllMode, package.ParentDiskFileLocal, (package.PackageXml as PackageXmlV2)?.PreCacheBlocks, 0, environmentSetting.SessionId);
                    });
                }
                catch (Exception e)
                {
                    _logManager.WriteWarning($"failed to request cache blocks for '{package.ParentDiskFileLocal}', error '{e.GetType().Name}' '{e.Message}', continuing");
                }
            }
        }

        [Log]
        protected virtual void CreateShadows(ref List<PuncPackage> packages, EnvironmentSetting environmentSetting, List<PuncPackage> failedPackages)
        {
            var shadows = GetShadows(packages);
            _shadowManager.Create(shadows, environmentSetting.SessionId, out var shadowsFailed);
            _printManager.QuickPrint(shadowsFailed, "failed to create shadow packages");
            failedPackages.AddRange(shadowsFailed);
            packages = packages.Except(shadowsFailed).ToList();
        }

        [Log]
        protected virtual void DeleteShadows(List<PuncPackage> packages, bool fakeLogoff)
        {
            var shadows = GetShadows(packages);
            _shadowManager.Delete(shadows, fakeLogoff);
        }

        [Log]
        protected virtual void CreateChildren(ref List<PuncPackage> packages, List<PuncPackage> failedPackages, bool fast)
        {
            _vhdManager.CreateChildren(packages, out var childrenFailed, fast, false, _maxTries, _sleepBetweenTriesMs);
            _printManager.QuickPrint(childrenFailed, "failed to create child packages");
            failedPackages.AddRange(childrenFailed);
            packages = packages.Except(childrenFailed).ToList();
        }

        [Log]
        protected virtual void MountChildren(ref List<PuncPackage> packages, List<PuncPackage> failedPackages)
        {
            _vhdManager.MountChildren(packages, out var childrenFailed, _flexAppVhdMountTimeoutMs, false, _applicationPreservationMode, _maxTries, _sleepBetweenTriesMs);
            _printManager.QuickPrint(childrenFailed, "failed to mount packages");
            failedPackages.AddRange(childrenFailed);
            packages = packages.Except(childrenFailed).ToList();
        }

        [Log]
        protected virtual void ReplayJitCut(ref List<PuncPackage> packages, EnvironmentSetting environmentSetting, List<PuncPackage> failedPackages)
        {
            // JitCut replay takes the session id and the session lock. Non-JitCut replay takes
            // only the lock.
            _replayManager.ReplayJitCut(packages, environmentSetting.SessionId, environmentSetting.SessionLock, false, out var failed);
            _printManager.QuickPrint(failed, "failed to replay jitcut packages");
            failedPackages.AddRange(failed);
            packages = packages.Except(failed).ToList();
        }

        [Log]
        protected virtual void ReplayNonJitCut(ref List<PuncPackage> packages, EnvironmentSetting environmentSetting, List<PuncPackage> failedPackages)
        {
            _replayManager.ReplayNonJitCut(packages, environmentSetting.SessionLock, false, out var failed);
            _printManager.QuickPrint(failed, "failed to replay nonjitcut packages");
            failedPackages.AddRange(failed);
            packages = packages.Except(failed).ToList();
        }

        [Log]
        protected virtual void CreateUserToken(ref List<PuncPackage> packages, List<PuncPackage> failedPackages)
        {
            // The token is written last, so a package counts as installed for the user only after
            // every earlier step succeeded for it.
            _userTokenManager.Create(packages, out var failed);
            _printManager.QuickPrint(failed, "failed to write token packages");
            failedPackages.AddRange(failed);
            packages = packages.Except(failed).ToList();
        }

        [Log]
        protected virtual void DeleteUserToken(List<PuncPackage> packages)
        {
            _userTokenManager.Delete(packages);
        }

        [Log]
        protected virtual void AddShortcutsToValidList(List<PuncPackage> packages)
        {
            var packageXmls = packages.Select(x => x.PackageXml).ToList();
            _flexAppDiaShortcutManager.AddToValidTargets(packageXmls);
        }

        [Log]
        protected virtual void RemoveShortcutsFromValidList()
        {
            _flexAppDiaShortcutManager.RemoveValidTargets();
        }

        [Log]
        protected virtual void DeleteMarkedShortcutsNotOnValidList()
        {
            _flexAppDiaShortcutManager.DeleteMarkedWithoutValidTarget();
        }
    }
}
