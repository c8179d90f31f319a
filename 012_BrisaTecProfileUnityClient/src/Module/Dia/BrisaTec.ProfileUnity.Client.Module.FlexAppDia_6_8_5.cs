using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    internal class FlexAppDiaModule_6_8_5 : IFlexAppDiaModule_6_8_5
    {
        private readonly IEnvironmentSettingManager _environmentSettingManager;
        private readonly IFilterModule _filterModule;
        private readonly IFlexAppDiaShortcutManager _flexAppDiaShortcutManager;
        private readonly ILockManager _lockManager;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPackageManager _packageManager;
        private readonly IPerformanceSettingManager _performanceSettingManager;
        private readonly IPrintManager _printManager;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly IReplayManager _replayManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IShadowManager _shadowManager;
        private readonly IUserTokenManager _userTokenManager;
        private readonly IVhdManager _vhdManager;
        private readonly string _sourceTitle = "ProfileUnity Client.Net DIA";

        public FlexAppDiaModule_6_8_5(
            IEnvironmentSettingManager environmentSettingManager, 
            IFilterModule filterModule, 
            IFlexAppDiaShortcutManager flexAppDiaShortcutManager, 
            ILockManager lockManager, 
            ILogManager logManager,
            IModuleErrorHandler moduleErrorHandler, 
            IPackageManager packageManager, 
            IPerformanceSettingManager performanceSettingManager, 
            IPrintManager printManager,
            IProuNetClientService prouNetClientService,
            IReplayManager replayManager, 
            ISettingsManager settingsManager, 
            IShadowManager shadowManager, 
            IUserTokenManager userTokenManager, 
            IVhdManager vhdManager)
        {
            _environmentSettingManager = environmentSettingManager;
            _filterModule = filterModule;
            _flexAppDiaShortcutManager = flexAppDiaShortcutManager;
            _lockManager = lockManager;
            _logManager = logManager;
            _moduleErrorHandler = moduleErrorHandler;
            _packageManager = packageManager;
            _performanceSettingManager = performanceSettingManager;
            _printManager = printManager;
            _prouNetClientService = prouNetClientService;
            _replayManager = replayManager;
            _settingsManager = settingsManager;
            _shadowManager = shadowManager;
            _userTokenManager = userTokenManager;
            _vhdManager = vhdManager;
        }

        /// <summary>
        /// Sign-in processing runs only when AsyncModule is set and at least one entry passes its
        /// filter. Errors thrown during processing go to the module error handler instead of
        /// propagating.
        /// </summary>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking)
        {
            if (ShouldProcessingBePerformed(flexAppDias) && _settingsManager.AsyncModule)
            {
                _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () => { ProcessLogon(flexAppDias, iniFileNameAndPathHash, enableCloaking); });
            }
        }

        /// <summary>
        /// Unlike Logon, sign-out does not check AsyncModule. It needs only one entry that passes
        /// its filter.
        /// </summary>
        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () => { ProcessLogoff(flexAppDias, iniFileNameAndPathHash, enableCloaking); });
            }
        }

        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
        {
            // Filters are evaluated here and again in Filter, so a filter whose result changes
            // between the two calls can yield an empty filterTrue.
            return flexAppDias.Any(x => _filterModule.Process(x.Filter));
        }

        [Logging.Log]
        protected virtual void ProcessLogon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking)
        {
            Filter(flexAppDias, out var filterTrue, out var filterFalse);
            LoadSettings(
                enableCloaking, 
                out var environmentSetting, 
                out var performanceSetting
            );
            var packages = LoadPackages(filterTrue, iniFileNameAndPathHash);
            // ToList snapshots the matches first, because removing from the list while enumerating
            // it directly would throw. This removal is also what lets AccessCachedBlocks and the
            // shortcut steps read PackageXml without a null check.
            foreach (var package in packages.Where(package => package.PackageXml == null).ToList())
            {
                _moduleErrorHandler.LogToEventLog($"Failed to playback package: missing xml data ({package.XmlFileRemote})", _sourceTitle, EventLogEntryType.Error);
                packages.Remove(package);
            }
            var mutexes = new List<Mutex>();
            var packagesPlaybackToken = new List<Package>();
            try
            {
                // Only the packages returned in packagesPlaybackToken go on through playback. The
                // finally block unlocks that same list with the same mutexes. If Lock throws, both
                // variables still hold the empty lists created above, so Unlock receives empty
                // lists.
                _lockManager.Lock(packages, out mutexes, out packagesPlaybackToken, out var packagesShadowToken);
                var playbackNew = packagesPlaybackToken;
                // Packages the user already has a token for are dropped entirely. Nothing is
                // replayed or recreated for them at this sign-in.
                var playbackNewAlreadyInstalled = _userTokenManager.IsInstalledForUser(playbackNew);
                playbackNew = playbackNew.Except(playbackNewAlreadyInstalled).ToList();
                // Packages another session already installed on the machine only need a replay and
                // a user token. Packages not on the machine also need folders, shadows and
                // children, and for non-JitCut packages a mount.
                var playbackNewAlreadyOnMachine = _userTokenManager.IsInstalledOnMachine(playbackNew);
                var playbackNewAlreadyOnMachineJitCut = playbackNewAlreadyOnMachine.Where(x => x.UseJitCalculated).ToList();
                var playbackNewAlreadyOnMachineNonJitCut = playbackNewAlreadyOnMachine.Where(x => !x.UseJitCalculated).ToList();
                // From here playbackNew holds only packages that were not on the machine.
                // Already-on-machine packages never return to it, so later shortcut registration
                // and validation see only the not-on-machine set.
                playbackNew = playbackNew.Except(playbackNewAlreadyOnMachine).ToList();
                var playbackNewNotOnMachineJitCut = playbackNew.Where(x => x.UseJitCalculated).ToList();
                var playbackNewNotOnMachineNonJitCut = playbackNew.Where(x => !x.UseJitCalculated).ToList();
                _printManager.FullPrint(playbackNewAlreadyOnMachineJitCut, "already installed on machine jitcut packages");
                _printManager.FullPrint(playbackNewAlreadyOnMachineNonJitCut, "already installed on machine non jitcut packages");
                _printManager.FullPrint(playbackNewNotOnMachineJitCut, "jitcut packages");
                _printManager.FullPrint(playbackNewNotOnMachineNonJitCut, "non jitcut packages");
                InstallAlreadyOnMachineJitCut(playbackNewAlreadyOnMachineJitCut, environmentSetting, out var playbackNewAlreadyOnMachineJitCutFailed);
                // A JitCut package that failed has already been rolled back by the finally block
                // in InstallAlreadyOnMachineJitCut. It is then retried through the non-JitCut
                // path, so only failures of that second attempt are logged as errors.
                playbackNewAlreadyOnMachineNonJitCut.AddRange(playbackNewAlreadyOnMachineJitCutFailed);
                InstallAlreadyOnMachineNonJitCut(playbackNewAlreadyOnMachineNonJitCut, environmentSetting, out var playbackNewAlreadyOnMachineNonJitCutFailed);
                if (playbackNewAlreadyOnMachineNonJitCutFailed.Count > 0)
                {
                    foreach(var package in playbackNewAlreadyOnMachineNonJitCutFailed)
                    {
                        var displayName = package.PackageXml == null ? package.XmlFileLocal : package.PackageXml.DisplayName;
                        _moduleErrorHandler.LogToEventLog($"Failed to playback package: {displayName} [005]", _sourceTitle, EventLogEntryType.Error);
                    }
                }
                InstallJitCut(playbackNewNotOnMachineJitCut, environmentSetting, out var playbackNewNotOnMachineJitCutFailed);
                // This is the same fallback as above. JitCut failures are uninstalled, then
                // retried as non-JitCut. A package that fails both times appears in
                // playbackNewNotOnMachineNonJitCutFailed.
                playbackNewNotOnMachineNonJitCut.AddRange(playbackNewNotOnMachineJitCutFailed);
                InstallNonJitCut(playbackNewNotOnMachineNonJitCut, environmentSetting, out var playbackNewNotOnMachineNonJitCutFailed);
                if (playbackNewNotOnMachineNonJitCutFailed.Count > 0)
                {
                    foreach(var package in playbackNewNotOnMachineNonJitCutFailed)
                    {
                        var displayName = package.PackageXml == null ? package.XmlFileLocal : package.PackageXml.DisplayName;
                        _moduleErrorHandler.LogToEventLog($"Failed to playback package: {displayName} [010]", _sourceTitle, EventLogEntryType.Error);
                    }
                    // Packages that failed on both paths are excluded so their shortcuts are
                    // neither registered as valid nor validated. JitCut packages that succeeded as
                    // non-JitCut stay in the list.
                    playbackNew = playbackNew.Except(playbackNewNotOnMachineNonJitCutFailed).ToList();
                }
                AddShortcutsToValidList(playbackNew);
                // Marked shortcuts are deleted only when the agent service is not installed and
                // the current user is not the same as the client service account.
                if (!environmentSetting.IsPhotonAgentServiceInstalled && !_prouNetClientService.IsUserSameAsService())
                { 
                    DeleteMarkedShortcutsNotOnValidList(); 
                }
                // The report is written before validation starts, because validation runs on a
                // background thread that is not awaited.
                ReportManager.Report(_logManager);
                // Validation does not hold the package locks. Unlock in the finally block may run
                // while the worker is still checking files.
                ValidateShortcuts(playbackNew);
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
        private void ValidateShortcuts(List<Package> packages)
        {
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(delegate (object o, System.ComponentModel.DoWorkEventArgs e)
                {
                    List<Package> packageList = e.Argument as List<Package>;

                    if (packageList != null)
                    {
                        foreach (Package package in packageList)
                        {
                            if (package.PackageXml == null)
                            {
                                _moduleErrorHandler.LogToEventLog($"Could not read xml data: {package.XmlFileRemote}", _sourceTitle, EventLogEntryType.Error);
                            }
                            else
                            {
                                // The header is built for every package. A package with no missing
                                // links still produces an entry containing just the header line.
                                string message = $"Shortcuts are missing or invalid for {package.PackageXml.DisplayName}:\n";

                                // Links with an empty Target are skipped. When a link file exists
                                // but its target does not, the target check is skipped for
                                // packages using raw JIT, whose targets need not exist as files.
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

                                _moduleErrorHandler.LogToEventLog(message, _sourceTitle, EventLogEntryType.Error);
                            }
                        }
                    }
                });
            bw.RunWorkerAsync(packages);
        }

        [Logging.Log]
        protected virtual void ProcessLogoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking)
        {
            Filter(flexAppDias, out var filterTrue, out var filterFalse);
            var packages = LoadPackages(filterTrue, iniFileNameAndPathHash);
            var mutexes = new List<Mutex>();
            var packagesPlaybackToken = new List<Package>();
            try
            {
                _lockManager.Lock(
                    packages,
                    out mutexes,
                    out packagesPlaybackToken,
                    out var packagesShadowToken
                );
                // A token Count above 1 means other users also hold this package. For those
                // packages only this user's token is removed, and the shared replay, mounts,
                // shadows and folders stay in place.
                var packagesPlaybackTokenPresentOnOtherUsers = packagesPlaybackToken.Select(x => x).Where(x => _userTokenManager.Count(x) > 1).ToList();
                // Except relies on Package equality. Packages held only by this user get a full
                // reverse, unmount and delete, plus bulk mount folder cleanup below.
                var packagesPlaybackTokenPresentOnOnlyCurrentUser = packagesPlaybackToken.Except(packagesPlaybackTokenPresentOnOtherUsers).ToList(); ;
                var packagesPlaybackTokenPresentOnOtherUsersJitCut = packagesPlaybackTokenPresentOnOtherUsers.Where(x => x.UseJitCalculated).ToList();
                var packagesPlaybackTokenPresentOnOtherUsersNonJitCut = packagesPlaybackTokenPresentOnOtherUsers.Where(x => !x.UseJitCalculated).ToList();
                var packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut = packagesPlaybackTokenPresentOnOnlyCurrentUser.Where(x => x.UseJitCalculated).ToList();
                var packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut = packagesPlaybackTokenPresentOnOnlyCurrentUser.Where(x => !x.UseJitCalculated).ToList();
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOtherUsersJitCut, "multi install jitcut packages");
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOtherUsersNonJitCut, "multi install non jitcut packages");
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut, "single install jitcut packages");
                _printManager.FullPrint(packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut, "single install non jitcut packages");
                UninstallAlreadyOnMachineJitCut(packagesPlaybackTokenPresentOnOtherUsersJitCut);
                UninstallAlreadyOnMachineNonJitCut(packagesPlaybackTokenPresentOnOtherUsersNonJitCut);
                UninstallJitCut(packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut);
                UninstallNonJitCut(packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut);
                // Bulk mount folders are removed only for packages this user held alone, after
                // they have been unmounted.
                DeleteBulkMountFolders(packagesPlaybackTokenPresentOnOnlyCurrentUserJitCut);
                DeleteBulkMountFolders(packagesPlaybackTokenPresentOnOnlyCurrentUserNonJitCut);
                // The valid-target list is cleared for this user regardless of which packages were
                // removed.
                RemoveShortcutsFromValidList();
            }
            finally
            {
                _lockManager.Unlock(packagesPlaybackToken, mutexes);
            }
        }

        [Logging.Log]
        protected virtual void Filter(IList<FlexAppDia> flexAppDias, out List<FlexAppDia> filterTrue, out List<FlexAppDia> filterFalse)
        {
            filterTrue = flexAppDias.Where(x => _filterModule.Process(x.Filter)).ToList();
            // Except removes every entry equal to one in filterTrue, so duplicate FlexAppDia
            // entries that pass their filter never appear in filterFalse.
            filterFalse = flexAppDias.Except(filterTrue).ToList();
            _printManager.QuickPrint(filterFalse, "skipping filter == false entries");
        }

        [Logging.Log]
        protected virtual void LoadSettings(bool enableCloaking, out EnvironmentSetting environmentSetting, out PerformanceSetting performanceSetting)
        {
            environmentSetting = _environmentSettingManager.Load(enableCloaking);
            performanceSetting = _performanceSettingManager.Load();
        }

        [Logging.Log]
        protected virtual List<Package> LoadPackages(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            return _packageManager.Translate(flexAppDias, iniFileNameAndPathHash);
        }
    
        /// <summary>
        /// Already-on-machine packages skip folder, shadow and child creation. On failure,
        /// UninstallAlreadyOnMachineJitCut deletes only the user token and leaves machine state
        /// untouched.
        /// </summary>
        [Logging.Log]
        protected virtual void InstallAlreadyOnMachineJitCut(List<Package> packages, EnvironmentSetting environmentSetting, out List<Package> failedPackages)
        {
            failedPackages = new List<Package>();
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            try
            {
                // Each step narrows packages through ref, so later steps see only survivors.
                // failedPackages accumulates across all steps and never contains a package that
                // succeeded.
                ReplayJitCut(ref packages, environmentSetting, failedPackages);
                CreateUserToken(ref packages, failedPackages);
            }
            finally
            {
                // This runs even when a step throws, so packages that failed before the throw are
                // rolled back. Distinct guards against a package being added by more than one
                // step.
                UninstallAlreadyOnMachineJitCut(failedPackages.Distinct().ToList());
            }
        }

        [Logging.Log]
        protected virtual void UninstallAlreadyOnMachineJitCut(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            DeleteUserToken(packages);
        }
    
        [Logging.Log]
        protected virtual void InstallAlreadyOnMachineNonJitCut(List<Package> packages, EnvironmentSetting environmentSetting, out List<Package> failedPackages)
        {
            failedPackages = new List<Package>();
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
                UninstallAlreadyOnMachineNonJitCut(failedPackages.Distinct().ToList());
            }
        }

        [Logging.Log]
        protected virtual void UninstallAlreadyOnMachineNonJitCut(List<Package> packages)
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
        [Logging.Log]
        protected virtual void InstallJitCut(List<Package> packages, EnvironmentSetting environmentSetting, out List<Package> failedPackages)
        {
            
            failedPackages = new List<Package>();
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            try
            {
                CreateFolders(packages);
                DownloadIcos(packages);
                // Only cache-mode or cloud packages get shadows; see GetShadows. Those that fail
                // are removed before children are created.
                CreateShadows(ref packages, environmentSetting, failedPackages);
                CreateChildren(ref packages, failedPackages, true);
                ReplayJitCut(ref packages, environmentSetting, failedPackages);
                // Pre-cache reads add nothing to failedPackages, so a read error cannot roll back
                // an otherwise installed package.
                AccessCachedBlocks(ref packages, environmentSetting);
                CreateUserToken(ref packages, failedPackages);
            }
            finally
            {
                // Rollback runs in the reverse order of install: token, replay, unmount, children,
                // shadows, folders. Each call receives the full failed list, even for steps a
                // package never reached.
                UninstallJitCut(failedPackages.Distinct().ToList());
            }
        }

        [Logging.Log]
        protected virtual void UninstallJitCut(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            // The token is deleted first, so a partly removed package is no longer counted as
            // installed for this user.
            DeleteUserToken(packages);
            ReverseJitCut(packages);
            UnmountChildren(packages);
            DeleteChildren(packages);
            DeleteShadows(packages);
            DeleteFolders(packages);
        }
    
        [Logging.Log]
        protected virtual void InstallNonJitCut(List<Package> packages, EnvironmentSetting environmentSetting, out List<Package> failedPackages)
        {
            failedPackages = new List<Package>();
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
                AccessCachedBlocks(ref packages, environmentSetting);
                CreateUserToken(ref packages, failedPackages);
            }
            finally
            {
                UninstallNonJitCut(failedPackages.Distinct().ToList());
            }
        }

        [Logging.Log]
        protected virtual void UninstallNonJitCut(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            DeleteUserToken(packages);
            // Non-JitCut replay is reversed before its children are unmounted, matching the
            // reverse of the install order.
            ReverseNonJitCut(packages);
            UnmountChildren(packages);
            DeleteChildren(packages);
            DeleteShadows(packages);
            DeleteFolders(packages);
        }
    
        [Logging.Log]
        protected virtual void DownloadIcos(List<Package> packages)
        {
            _packageManager.DownloadIcos(packages);
        }

        [Logging.Log]
        protected virtual void CreateFolders(List<Package> packages)
        {
            _packageManager.CreateFolders(packages);
        }

        [Logging.Log]
        protected virtual void DeleteFolders(List<Package> packages)
        {
            _packageManager.DeleteFolders(packages);
        }

        [Logging.Log]
        protected virtual void DeleteBulkMountFolders(List<Package> packages)
        {
            _packageManager.DeleteBulkMountFolders(packages);
        }

        protected virtual List<Package> GetShadows(List<Package> packages)
        {
            // Shadows exist only for packages in cache mode or cloud packages. DeleteShadows
            // applies the same rule, so create and delete stay symmetric.
            return packages.Where(x => x.UseCacheMode || x.IsCloud).ToList();
        }

        [Logging.Log]
        protected virtual void AccessCachedBlocks(ref List<Package> packages, EnvironmentSetting environmentSetting)
        { 
            // PackageXml is dereferenced without a null check. This relies on ProcessLogon
            // removing packages with null PackageXml first.
            var vhdFiles = packages.Where(x => (x.PredictiveBlockCaching && !string.IsNullOrEmpty(x.PackageXml.PreCacheBlocks))).ToList();
            foreach (var package in vhdFiles)
            {
                _logManager.WriteInfo("AccessCachedBlocks: triggering pre-cache block read for:");

                _logManager.WriteDebug("   ParentVhdFileLocal     : " + package.ParentVhdFileLocal);
                _logManager.WriteDebug(string.Format("   PredictiveBlockCaching : {0}", package.PredictiveBlockCaching));
                _logManager.WriteDebug(string.Format("   PreCacheBlocks.Length  : {0}", package.PackageXml?.PreCacheBlocks?.Length));
                
                _shadowManager.ReadShadow(package.ParentVhdFileLocal, package.PackageXml.PreCacheBlocks);
                _logManager.WriteDebug("AccessCachedBlocks: returning");
            }
        }

        [Logging.Log]
        protected virtual void CreateShadows(ref List<Package> packages, EnvironmentSetting environmentSetting, List<Package> failedPackages)
        {
            var shadows = GetShadows(packages);
            _shadowManager.Create(shadows, environmentSetting.SessionId, out var shadowsFailed);
            _printManager.QuickPrint(shadowsFailed, "failed to create shadow packages");
            failedPackages.AddRange(shadowsFailed);
            packages = packages.Except(shadowsFailed).ToList();
        }

        [Logging.Log]
        protected virtual void DeleteShadows(List<Package> packages)
        {
            var shadows = GetShadows(packages);
            _shadowManager.Delete(shadows);
        }

        [Logging.Log]
        protected virtual void CreateChildren(ref List<Package> packages, List<Package> failedPackages, bool fast)
        {
            _vhdManager.CreateChildren(packages, out var childrenFailed, fast);
            _printManager.QuickPrint(childrenFailed, "failed to create child packages");
            failedPackages.AddRange(childrenFailed);
            packages = packages.Except(childrenFailed).ToList();
        }

        [Logging.Log]
        protected virtual void DeleteChildren(List<Package> packages)
        {
            _vhdManager.DeleteChildren(packages);
        }

        [Logging.Log]
        protected virtual void MountChildren(ref List<Package> packages, List<Package> failedPackages)
        {
            _vhdManager.MountChildren(packages, out var childrenFailed);
            _printManager.QuickPrint(childrenFailed, "failed to mount packages");
            failedPackages.AddRange(childrenFailed);
            packages = packages.Except(childrenFailed).ToList();
        }

        [Logging.Log]
        protected virtual void UnmountChildren(List<Package> packages)
        {
            _vhdManager.UnmountChildren(packages);
        }

        [Logging.Log]
        protected virtual void ReplayJitCut(ref List<Package> packages, EnvironmentSetting environmentSetting, List<Package> failedPackages)
        {
            // JitCut replay takes the session id and the session lock. Non-JitCut replay takes
            // only the lock.
            _replayManager.ReplayJitCut(packages, environmentSetting.SessionId, environmentSetting.SessionLock, out var failed);
            _printManager.QuickPrint(failed, "failed to replay jitcut packages");
            failedPackages.AddRange(failed);
            packages = packages.Except(failed).ToList();
        }

        [Logging.Log]
        protected virtual void ReplayNonJitCut(ref List<Package> packages, EnvironmentSetting environmentSetting, List<Package> failedPackages)
        {
            _replayManager.ReplayNonJitCut(packages, environmentSetting.SessionLock, out var failed);
            _printManager.QuickPrint(failed, "failed to replay nonjitcut packages");
            failedPackages.AddRange(failed);
            packages = packages.Except(failed).ToList();
        }

        [Logging.Log]
        protected virtual void ReverseJitCut(List<Package> packages)
        {
            _replayManager.ReverseJitCut(packages);
        }

        [Logging.Log]
        protected virtual void ReverseNonJitCut(List<Package> packages)
        {
            _replayManager.ReverseNonJitCut(packages);
        }

        [Logging.Log]
        protected virtual void CreateUserToken(ref List<Package> packages, List<Package> failedPackages)
        {
            // The token is written last, so a package counts as installed for the user only after
            // every earlier step succeeded for it.
            _userTokenManager.Create(packages, out var failed);
            _printManager.QuickPrint(failed, "failed to write token packages");
            failedPackages.AddRange(failed);
            packages = packages.Except(failed).ToList();
        }

        [Logging.Log]
        protected virtual void DeleteUserToken(List<Package> packages)
        {
            _userTokenManager.Delete(packages);
        }

        [Logging.Log]
        protected virtual void AddShortcutsToValidList(List<Package> packages)
        {
            // This passes each package's PackageXml. Null entries cannot occur because those
            // packages were removed in ProcessLogon.
            var vhdFiles = packages.Select(x => x.PackageXml).ToList();
            _flexAppDiaShortcutManager.AddToValidTargets(vhdFiles);
        }

        [Logging.Log]
        protected virtual void RemoveShortcutsFromValidList()
        {
            _flexAppDiaShortcutManager.RemoveValidTargets();
        }

        [Logging.Log]
        protected virtual void DeleteMarkedShortcutsNotOnValidList()
        {
            _flexAppDiaShortcutManager.DeleteMarkedWithoutValidTarget();
        }
    }
}
