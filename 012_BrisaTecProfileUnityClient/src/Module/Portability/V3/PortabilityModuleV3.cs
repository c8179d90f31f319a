/*
 * Restores archived user settings at logon, handles post-login settings and a mapped-drive and
 * desktop refresh after logon, and backs settings up at logoff, then writes the new manifest and
 * prunes stale archive files. Logon, PostLogon and Logoff first check each setting's filter, then
 * hand off to ProcessLogon or ProcessLogoff. These normalise save paths, load an archive manifest
 * (falling back to secondary locations and rewriting every setting's SavePath when one loads), and
 * run each setting serially or in parallel. The manifest loaded at logon is copied into the user
 * profile so logoff can reuse it instead of reading the save paths again. When de-elevation is
 * configured outside a sync run, both paths start a separate process and return at once.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3
{
    using BrisaTec.ProfileUnity.Client.Common;
    using BrisaTec.ProfileUnity.Client.Common.Credential;
    using BrisaTec.ProfileUnity.Client.Common.Model;
    using BrisaTec.ProfileUnity.Client.Framework.Common;
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks;
    using BrisaTec.ProfileUnity.Client.Model;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V2;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Misc;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Refresh;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore;
    using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator;
    using BrisaTec.Sys.Io.Cloud.Cloud;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;

    /// <summary>
    /// Keeps no mutable state of its own; everything it changes is either the Configuration passed
    /// in (SavePath rewrites) or data held by the injected collaborators.
    /// </summary>
    internal class PortabilityModuleV3 : IPortabilityModuleV3
    {
        private readonly IArchiveBackup _archiveBackup;
        /// <summary>
        /// File system for save paths. It is used to tell cloud paths from local ones, to combine
        /// archive paths, and to list and delete files when old archives are pruned.
        /// </summary>
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;
        private readonly IArchiveGroupTranslator _archiveGroupTranslator;
        private readonly IArchiveManifestManager _archiveManifestManager;
        private readonly IArchiveRestore _archiveRestore;
        private readonly IClassicArchiveTranslator _classicArchiveTranslator;
        private readonly IFileMetricTracker _fileMetricTracker;
        private readonly Framework.Sys.Io.IFileUnlocker _fileUnlocker;
        private readonly IFilterModule _filterModule;
        private readonly Framework.Logging.ILogManager _logManager;
        /// <summary>
        /// Runs the mapped-drive and desktop refresh, which PostLogon invokes.
        /// </summary>
        private readonly IPortabilityRefresh _portabilityRefresh;
        /// <summary>
        /// Queues this module for a later post-flight run when some settings must act after login.
        /// </summary>
        private readonly IPostFlightManager _postFlightManager;
        private readonly IRetentionPolicyManager _retentionPolicyManager;
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// Maps save paths to fallback locations by index. It also wraps each backup in Retry,
        /// whose callback can move a setting to a different save path.
        /// </summary>
        private readonly ISecondaryPath _secondaryPath;
        /// <summary>
        /// Per-setting failure marker keyed by Uid. It is deleted after a successful restore and
        /// written when a suppressed restore error occurs with PortabilityPerArchiveErrorHandling
        /// on. Logoff checks it to decide whether to skip that setting's backup.
        /// </summary>
        private readonly ILogonFailFileManagerV2 _logonFailFileManagerV2;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IAppPaths _appPaths;
        private readonly ITriggerExeCommand _triggerExeCommand;

        public PortabilityModuleV3(
            Framework.Logging.ILogManager logManager,
            IFilterModule filterModule,
            IArchiveGroupTranslator archiveGroupTranslator,
            IArchiveBackup archiveBackup,
            IArchiveRestore archiveRestore,
            IArchiveManifestManager archiveManifestManager,
            ISettingsManager settingsManager,
            IClassicArchiveTranslator classicArchiveTranslator,
            IFileMetricTracker fileMetricTracker,
            Framework.Sys.Io.IFileUnlocker fileUnlocker,
            IRetentionPolicyManager retentionPolicyManager,
            IPortabilityRefresh portabilityRefresh,
            IPostFlightManager postFlightManager,
            ICloudFileSystemReadWrite archiveFileSystem,
            ISecondaryPath secondaryPath,
            ILogonFailFileManagerV2 logonFailFileManagerV2,
            IModuleErrorHandler moduleErrorHandler,
            IAppPaths appPaths,
            ITriggerExeCommand triggerExeCommand)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _archiveGroupTranslator = archiveGroupTranslator;
            _archiveBackup = archiveBackup;
            _archiveRestore = archiveRestore;
            _archiveManifestManager = archiveManifestManager;
            _settingsManager = settingsManager;
            _classicArchiveTranslator = classicArchiveTranslator;
            _fileMetricTracker = fileMetricTracker;
            _fileUnlocker = fileUnlocker;
            _retentionPolicyManager = retentionPolicyManager;
            _portabilityRefresh = portabilityRefresh;
            _postFlightManager = postFlightManager;
            _archiveFileSystem = archiveFileSystem;
            _secondaryPath = secondaryPath;
            _logonFailFileManagerV2 = logonFailFileManagerV2;
            _moduleErrorHandler = moduleErrorHandler;
            _appPaths = appPaths;
            _triggerExeCommand = triggerExeCommand;
        }

        /// <summary>
        /// Returns the flag from ProcessLogon, so true means an error was caught and suppressed
        /// during restore, not success. It restores settings that run at logon. Post-login work is
        /// not run here but registered with the post-flight manager.
        /// </summary>
        public virtual bool Logon(Configuration configuration, bool performMappedDriveRefresh, bool performDesktopRefresh, string ini)
        {
            var result = false;

            // Restore runs only when at least one setting passes its filter and is not marked for
            // post-login processing.
            if (ShouldLogonBePerformed(configuration.PortabilitySettings))
            {
                result = ProcessLogon(configuration, false);
            }

            // The refresh check is true whenever any setting passes its filter, so in practice any
            // matching setting queues the post-flight step, as does any setting flagged
            // ProcessActionPostLogin even if its filter fails.
            if (configuration.PortabilitySettings.Any(x => x.ProcessActionPostLogin) || ShouldPostLogonBePerformedForRefresh(configuration.PortabilitySettings, performMappedDriveRefresh, performDesktopRefresh))
            {
                // The flag is false only when SyncModule and PortabilityDeelevate are both true;
                // every other combination asks for a separate elevated process.
                var executeModuleInSeparateProcessWithElevatedRights = _settingsManager.SyncModule && _settingsManager.PortabilityDeelevate ? false : true;
                _postFlightManager.Add(BrisaTec.ProfileUnity.Client.Model.Module.PortabilitySettings, PostFlightTiming.Early, executeModuleInSeparateProcessWithElevatedRights, ini, null);
            }

            return result;
        }

        /// <summary>
        /// Second stage, reached through the post-flight entry queued by Logon. It restores only
        /// the settings flagged ProcessActionPostLogin, then refreshes mapped drives and the
        /// desktop. It returns the same error flag as Logon.
        /// </summary>
        public virtual bool PostLogon(Configuration configuration, bool performMappedDriveRefresh, bool performDesktopRefresh)
        {
            var result = false;

            if (ShouldPostLogonBePerformedForSettings(configuration.PortabilitySettings))
            {
                result = ProcessLogon(configuration, true);
            }

            if (ShouldPostLogonBePerformedForRefresh(configuration.PortabilitySettings, performMappedDriveRefresh, performDesktopRefresh))
            {
                // The refresh runs after the post-login restore, so restored settings are in place
                // before drives and desktop are refreshed.
                _portabilityRefresh.Refresh(performMappedDriveRefresh, performDesktopRefresh);
            }

            return result;
        }

        public virtual void Logoff(Configuration configuration)
        {
            if (ShouldLogoffBePerformed(configuration.PortabilitySettings))
            {
                ProcessLogoff(configuration);
            }
        }

        /// <summary>
        /// True if any setting passes its filter and is meant to run at logon rather than after it.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<PortabilitySetting> portabilitySetting)
        {
            return portabilitySetting.Any(x => _filterModule.Process(x.Filter) && !x.ProcessActionPostLogin);
        }

        /// <summary>
        /// Mirror of ShouldLogonBePerformed: true only for a filter-passing setting flagged
        /// ProcessActionPostLogin.
        /// </summary>
        private bool ShouldPostLogonBePerformedForSettings(IEnumerable<PortabilitySetting> portabilitySetting)
        {
            return portabilitySetting.Any(x => _filterModule.Process(x.Filter) && x.ProcessActionPostLogin);
        }

        /// <summary>
        /// The answer depends only on the filters: true if any setting's filter passes.
        /// </summary>
        private bool ShouldPostLogonBePerformedForRefresh(IEnumerable<PortabilitySetting> portabilitySetting, bool performMappedDriveRefresh, bool performDesktopRefresh)
        {
            return portabilitySetting.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        /// Backup runs at logoff when any setting's filter passes, regardless of its post-login
        /// flag.
        /// </summary>
        private bool ShouldLogoffBePerformed(IEnumerable<PortabilitySetting> portabilitySetting)
        {
            return portabilitySetting.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual bool ProcessLogon(Configuration configuration, bool postLogon)
        {
            // The restore is delegated to a de-elevated child process started with SyncModule
            // True. That child fails this guard and processes inline.
            if (_settingsManager.SyncModule == false && _settingsManager.PortabilityDeelevate == true)
            {
                LaunchModuleInSeparateSyncProcess();
                return false;
            }

            var caughtErrorDuringLogon = false;

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            _logManager.WriteInfo("PortabilityModuleV3.ProcessLogon start");

            // Returning here skips the event-log posts below, so an empty configuration reports
            // neither success nor failure.
            if (configuration.PortabilitySettings.Count == 0)
            {
                _logManager.WriteInfo("no portability settings, will not process");
                return caughtErrorDuringLogon;
            }

            // Path separators must be normalised before GetSavePaths and the manifest lookups,
            // which compare paths as strings.
            FixSavePaths(configuration);

            _archiveGroupTranslator.ExpandCustomFilesystemRules(configuration);

            _logManager.WriteDebug("read user profile manifest file(s)");
            // Manifest left in the profile by the previous logoff. Restore uses it alongside the
            // archive's manifest.
            var userProfileArchiveManifest = _archiveManifestManager.LoadFromUserProfileLogoff();

            _logManager.WriteDebug("read archive manifest file(s)");

            var savePaths = GetSavePaths(configuration).ToList();

            _logManager.WriteDebug("savePaths:");
            foreach (var savePath in savePaths)
            {
                _logManager.WriteDebug("   " + savePath);
            }

            // A null result means no manifest could be read at any primary save path, which
            // triggers the secondary-location search.
            var archiveArchiveManifest = _archiveManifestManager.Load(savePaths);

            if (archiveArchiveManifest == null)
            {
                _logManager.WriteDebug("primary archiveArchiveManifest Contents is NULL @ paths = " + string.Join(",", savePaths.ToArray()));

                // Returns one list of fallback paths per secondary index, or null or empty when
                // none are configured.
                var xxx = _secondaryPath.Get(savePaths);

                if (xxx == null || xxx.Count == 0)
                {
                    _logManager.WriteDebug("no secondary paths");
                }
                else
                {
                    _logManager.WriteDebug("logging secondary paths :");
                    for (var index = 0; index < xxx.Count; index++)
                    {
                        _logManager.WriteDebug($"   secondary paths for index '{index}'");
                        foreach (var x in xxx[index])
                        {
                            _logManager.WriteDebug("      " + x);
                        }
                    }

                    _logManager.WriteDebug("evaluating secondary paths");

                    // Indexes are tried in order and the first that yields a manifest wins. For
                    // example, if index 0 loads nothing and index 1 loads a manifest, every
                    // setting is remapped with index 1 and index 2 is never tried.
                    for (var index = 0; index < xxx.Count; index++)
                    {
                        _logManager.WriteDebug($"   secondary path index : {index}");
                        var secondarySavePaths = xxx[index];

                        foreach (var x in secondarySavePaths)
                        {
                            _logManager.WriteDebug("      " + x);
                        }

                        archiveArchiveManifest = _archiveManifestManager.Load(secondarySavePaths);

                        if (archiveArchiveManifest == null)
                        {
                            _logManager.WriteDebug("   secondary archiveArchiveManifest Contents is NULL @ paths = " + string.Join(",", secondarySavePaths.ToArray()));
                        }
                        else
                        {
                            _logManager.WriteDebug($"   convert savePaths to secondary location with index {index}");
                            //replace savepath in the configuration
                            foreach (var portabilitySetting in configuration.PortabilitySettings)
                            {
                                // Each setting's own save path is mapped to the secondary
                                // location at the same index.
                                var secondarySavePath = _secondaryPath.Get(portabilitySetting.SavePath, index);

                                _logManager.WriteDebug("   original savepath : " + portabilitySetting.SavePath);
                                _logManager.WriteDebug("   new savepath      : " + secondarySavePath);

                                portabilitySetting.SavePath = secondarySavePath;
                            }

                            // Stops at the first secondary index whose manifest loaded, so later
                            // indexes cannot overwrite the rewritten paths.
                            break;
                        }
                    }

                    if (archiveArchiveManifest == null)
                    {
                        _logManager.WriteDebug("secondary archiveArchiveManifest Contents is STILL NULL");
                    }
                }
            }

            // Saved even when null. ProcessLogoff reads this copy back when it exists instead of
            // searching the save paths again.
            _archiveManifestManager.SaveToUserProfileLogon(archiveArchiveManifest);

            // Both branches share the same per-setting body. Only the parallel branch writes the
            // shared error flag from several threads.
            if (_settingsManager.PortabilityLogonParallelRules)
            {
                Parallel.ForEach(configuration.PortabilitySettings, portabilitySetting =>
                {
                    try
                    {
                        ProcessLogon(portabilitySetting, configuration, userProfileArchiveManifest, archiveArchiveManifest, postLogon);

                        // A successful restore clears any failure marker left for this setting, so
                        // a later logoff will back it up again.
                        _logonFailFileManagerV2.Delete(portabilitySetting.Uid);
                    }
                    catch (Exception exception)
                    {
                        // Without SuppressErrors the exception escapes the loop and ProcessLogon,
                        // and no event-log entry is posted from this method.
                        if (!_settingsManager.SuppressErrors)
                        {
                            throw;
                        }

                        ModuleErrorHandler.AddHandledModuleError(BrisaTec.ProfileUnity.Client.Model.Module.PortabilitySettings, exception, portabilitySetting.Uid);

                        _logManager.WriteError("An otherwise fatal error has been caught (processing will continue).  The error was:");
                        _logManager.WriteError(exception);

                        // With per-archive handling the error is recorded only in that setting's
                        // fail file and does not set the overall error flag. This lets the logoff
                        // skip just that setting.
                        if (_settingsManager.PortabilityPerArchiveErrorHandling)
                        {
                            _logonFailFileManagerV2.Write(exception, portabilitySetting.Uid);
                        }
                        else
                        {
                            caughtErrorDuringLogon = true;
                        }
                    }

                }, true);
            }
            else
            {
                foreach (var portabilitySetting in configuration.PortabilitySettings)
                {
                    try
                    {
                        ProcessLogon(portabilitySetting, configuration, userProfileArchiveManifest, archiveArchiveManifest, postLogon);

                        _logonFailFileManagerV2.Delete(portabilitySetting.Uid);
                    }
                    catch (Exception exception)
                    {
                        if (!_settingsManager.SuppressErrors)
                        {
                            throw;
                        }

                        ModuleErrorHandler.AddHandledModuleError(BrisaTec.ProfileUnity.Client.Model.Module.PortabilitySettings, exception, portabilitySetting.Uid);

                        _logManager.WriteError("An otherwise fatal error has been caught (processing will continue).  The error was:");
                        _logManager.WriteError(exception);

                        if (_settingsManager.PortabilityPerArchiveErrorHandling)
                        {
                            _logonFailFileManagerV2.Write(exception, portabilitySetting.Uid);
                        }
                        else
                        {
                            caughtErrorDuringLogon = true;
                        }
                    }
                }
            }

            // Written after all settings are processed, so metrics cover the whole restore.
            _fileMetricTracker.Log();

            stopwatch.Stop();

            _logManager.WriteInfo($"PortabilityModuleV3.ProcessLogon end {stopwatch.Elapsed}");

            // The success event is posted whenever no error flag was set. That includes runs where
            // errors went only to per-setting fail files.
            if (caughtErrorDuringLogon)
            {
                if (_settingsManager.PortabilityPostToEventLogOnFailure)
                {
                    _moduleErrorHandler.LogSimpleToEventLog("Portability Restore Failed", EventLogEntryType.Error);
                }
            }
            else
            {
                if (_settingsManager.PortabilityPostToEventLogOnSuccess)
                {
                    _moduleErrorHandler.LogSimpleToEventLog("Portability Restore Succeeded", EventLogEntryType.Information);
                }
            }

            return caughtErrorDuringLogon;
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogoff(Configuration configuration)
        {
            if (_settingsManager.SyncModule == false && _settingsManager.PortabilityDeelevate == true)
            {
                LaunchModuleInSeparateSyncProcess();
                return;
            }

            var errorDuringLogoff = false;

            try
            {
                _logManager.WriteInfo("PortabilityModuleV3.ProcessLogoff start");

                // The return passes through the try without an exception, so no event is posted
                // for an empty configuration.
                if (configuration.PortabilitySettings.Count == 0)
                {
                    _logManager.WriteInfo("no portability settings, will not process");
                    return;
                }

                FixSavePaths(configuration);

                _archiveGroupTranslator.ExpandCustomFilesystemRules(configuration);

                // Built from scratch during this logoff. Each successful backup adds its entries,
                // and it becomes the manifest saved everywhere below.
                var newArchiveManifest = new ArchiveManifest();

                // Holds settings whose backup reported a write. Only their possible files are
                // considered for deletion later.
                var writtenPortabilitySettings = new List<PortabilitySetting>();

                ArchiveManifest archiveArchiveManifest;

                // The profile copy saved at logon is preferred. When it is used, the save paths
                // are not searched and no secondary remapping happens here.
                if (_archiveManifestManager.ExistsInUserProfileLogon())
                {
                    archiveArchiveManifest = _archiveManifestManager.LoadFromUserProfileLogon();
                }
                else
                {
                    var savePaths = GetSavePaths(configuration).ToList();

                    archiveArchiveManifest = _archiveManifestManager.Load(savePaths);
                    if (archiveArchiveManifest == null)
                    {
                        _logManager.WriteDebug("primary archiveArchiveManifest Contents is NULL @ paths = " + string.Join(",", savePaths.ToArray()));

                        var xxx = _secondaryPath.Get(savePaths);

                        if (xxx == null || xxx.Count == 0)
                        {
                            _logManager.WriteDebug("no secondary paths");
                        }
                        else
                        {
                            // Same first-match search as at logon. The index that loads a manifest
                            // decides which secondary location every setting's SavePath is moved
                            // to.
                            for (var index = 0; index < xxx.Count; index++)
                            {
                                var yyy = xxx[index];

                                archiveArchiveManifest = _archiveManifestManager.Load(yyy);
                                if (archiveArchiveManifest == null)
                                {
                                    _logManager.WriteDebug("secondary archiveArchiveManifest Contents is NULL @ paths = " + string.Join(",", yyy.ToArray()));
                                }
                                else
                                {
                                    _logManager.WriteDebug("convert savepaths to secondary location");
                                    //replace savepath in the configuration
                                    foreach (var portabilitySetting in configuration.PortabilitySettings)
                                    {
                                        // As at logon, each setting's own save path is mapped to
                                        // the secondary location at the same index.
                                        var secondarySavePath = _secondaryPath.Get(portabilitySetting.SavePath, index);

                                        _logManager.WriteDebug("original savepath : " + portabilitySetting.SavePath);
                                        _logManager.WriteDebug("new savepath      : " + secondarySavePath);

                                        portabilitySetting.SavePath = secondarySavePath;
                                    }

                                    break;
                                }
                            }

                            if (archiveArchiveManifest == null)
                            {
                                _logManager.WriteDebug("secondary archiveArchiveManifest Contents is STILL NULL");
                            }
                        }
                    }
                }

                // Unlocking runs before any backup so configured locked files can be read into the
                // archives.
                UnlockFiles();

                if (_settingsManager.PortabilityLogoffParallelRules)
                {
                    _logManager.WriteInfo("processing portability settings in parallel");

                    Parallel.ForEach(configuration.PortabilitySettings, portabilitySetting =>
                    {
                        try
                        {
                            // A fail file from logon means this setting's restore failed. Its
                            // backup is skipped unless PortabilitySaveDespiteErrors is true, which
                            // keeps a failed restore from being saved over the archive.
                            if (_logonFailFileManagerV2.Exists(portabilitySetting.Uid) && _settingsManager.PortabilitySaveDespiteErrors == false)
                            {
                                _logManager.WriteInfo("skipping portability setting logoff, logon error file exists");
                                return;
                            }
                            else if (_logonFailFileManagerV2.Exists(portabilitySetting.Uid) && _settingsManager.PortabilitySaveDespiteErrors == true)
                            {
                                _logManager.WriteInfo("setting logon error file exists, but will NOT skip, PortabilitySaveDespiteErrors == true");
                            }

                            // The backup runs inside Retry. If Retry hands back a different path,
                            // the callback stores it on the setting, so the manifest and later
                            // deletion see the path actually used.
                            _secondaryPath.Retry(portabilitySetting.SavePath, () =>
                            {
                                if (ProcessLogoff(portabilitySetting, configuration, newArchiveManifest, archiveArchiveManifest))
                                {
                                    // List<T> is not safe for concurrent writes, so additions from
                                    // parallel workers are serialised here; the serial branch
                                    // needs no lock.
                                    lock (writtenPortabilitySettings)
                                    {
                                        writtenPortabilitySettings.Add(portabilitySetting);
                                    }
                                }
                            }, x =>
                            {
                                portabilitySetting.SavePath = x;
                            });
                        }
                        catch (Exception exception)
                        {
                            if (!_settingsManager.SuppressErrors)
                            {
                                throw;
                            }

                            ModuleErrorHandler.AddHandledModuleError(BrisaTec.ProfileUnity.Client.Model.Module.PortabilitySettings, exception, portabilitySetting.Uid);

                            _logManager.WriteError("An otherwise fatal error has been caught (processing will continue).  The error was:");
                            _logManager.WriteError(exception);

                            // Unlike at logon, any suppressed backup error sets the overall flag.
                            // Fail files are not written at logoff.
                            errorDuringLogoff = true;
                        }
                    }, true);
                }
                else
                {
                    _logManager.WriteInfo("processing portability settings serially");

                    foreach (var portabilitySetting in configuration.PortabilitySettings)
                    {
                        try
                        {
                            if (_logonFailFileManagerV2.Exists(portabilitySetting.Uid) && _settingsManager.PortabilitySaveDespiteErrors == false)
                            {
                                _logManager.WriteInfo("skipping portability setting logoff, logon error file exists");
                                continue;
                            }
                            else if (_logonFailFileManagerV2.Exists(portabilitySetting.Uid) && _settingsManager.PortabilitySaveDespiteErrors == true)
                            {
                                _logManager.WriteInfo("setting logon error file exists, but will NOT skip, PortabilitySaveDespiteErrors == true");
                            }

                            _secondaryPath.Retry(portabilitySetting.SavePath, () =>
                            {
                                if (ProcessLogoff(portabilitySetting, configuration, newArchiveManifest, archiveArchiveManifest))
                                {
                                    writtenPortabilitySettings.Add(portabilitySetting);
                                }
                            },
                            x =>
                            {
                                portabilitySetting.SavePath = x;
                            });
                        }
                        catch (Exception exception)
                        {
                            if (!_settingsManager.SuppressErrors)
                            {
                                throw;
                            }

                            ModuleErrorHandler.AddHandledModuleError(BrisaTec.ProfileUnity.Client.Model.Module.PortabilitySettings, exception, portabilitySetting.Uid);

                            _logManager.WriteError("An otherwise fatal error has been caught (processing will continue).  The error was:");
                            _logManager.WriteError(exception);

                            errorDuringLogoff = true;
                        }
                    }
                }

                // The same new manifest goes to the profile as the last logoff copy and as the
                // last logon copy, then to the save paths. The next logoff can then reuse the
                // profile copy even if no logon ran in between.
                _logManager.WriteInfo("writing manifest to user profile");
                _archiveManifestManager.SaveToUserProfileLogff(newArchiveManifest);

                _logManager.WriteInfo("writing manifest to user profile last login");
                _archiveManifestManager.SaveToUserProfileLogon(newArchiveManifest);

                _logManager.WriteInfo("writing manifest to save path(s)");
                _archiveManifestManager.Save(newArchiveManifest);

                // Pruning uses the new manifest, so files not listed in it become candidates for
                // deletion.
                DeleteOldArchives(newArchiveManifest, configuration, writtenPortabilitySettings);

                // Retention is skipped when the new manifest matches the one loaded earlier, so
                // unchanged logoffs do not rerun it.
                if (HaveArchivesChanged(archiveArchiveManifest, newArchiveManifest))
                {
                    _retentionPolicyManager.Process(newArchiveManifest, configuration.PortabilityRetention);
                }
                else
                {
                    _logManager.WriteInfo("skipping retention policy, no archive changes");
                }

                _fileMetricTracker.Log();

                if (errorDuringLogoff)
                {
                    if (_settingsManager.PortabilityPostToEventLogOnFailure)
                    {
                        _moduleErrorHandler.LogSimpleToEventLog("Portability Backup Failed", EventLogEntryType.Error);
                    }
                }
                else
                {
                    if (_settingsManager.PortabilityPostToEventLogOnSuccess)
                    {
                        _moduleErrorHandler.LogSimpleToEventLog("Portability Backup Succeeded", EventLogEntryType.Information);
                    }
                }

                _logManager.WriteInfo("PortabilityModuleV3.ProcessLogoff end");
            }
            catch
            {
                // Reached by any exception rethrown from the loops or raised by the manifest,
                // pruning or retention steps. The failure event is posted once before the
                // exception continues upward.
                if (_settingsManager.PortabilityPostToEventLogOnFailure)
                {
                    _moduleErrorHandler.LogSimpleToEventLog("Portability Backup Failed", EventLogEntryType.Error);
                }

                throw;
            }
        }

        [Log]
        protected virtual void ProcessLogon(PortabilitySetting portabilitySetting, Configuration configuration, ArchiveManifest userProfileArchiveManifest, ArchiveManifest archiveArchiveManifest, bool postLogon)
        {
            _logManager.WriteDebug(portabilitySetting);

            if (_filterModule.Process(portabilitySetting.Filter) == false)
            {
                _logManager.WriteInfo("Filter == false, will not process");
                return;
            }

            if (portabilitySetting.ProcessActionPostLogin != postLogon)
            {
                _logManager.WriteDebug("ProcessActionPostLogin == " + portabilitySetting.ProcessActionPostLogin + ", postLogon == " + postLogon + " will not process now");
                return;
            }

            // The false argument is what differs from logoff, where Translate is called with true.
            var archiveGroup = _archiveGroupTranslator.Translate(portabilitySetting, configuration, false);

            _archiveRestore.Restore(archiveGroup, userProfileArchiveManifest, archiveArchiveManifest);
        }

        [Log]
        protected virtual bool ProcessLogoff(PortabilitySetting portabilitySetting, Configuration configuration, ArchiveManifest newArchiveManifest, ArchiveManifest archiveArchiveManifest)
        {
            _logManager.WriteDebug(portabilitySetting);

            var archiveGroup = _archiveGroupTranslator.Translate(portabilitySetting, configuration, true);

            _archiveGroupTranslator.PossibleFiles(archiveGroup, newArchiveManifest.PossibleFiles);

            if (_filterModule.Process(portabilitySetting.Filter) == false)
            {
                _logManager.WriteInfo("Filter == false, will not process");
                return false;
            }

            // The old manifest is passed so Create can compare against what is already archived.
            // The new manifest receives this setting's entries.
            return _archiveBackup.Create(archiveGroup, archiveArchiveManifest, newArchiveManifest);
        }

        [Log]
        protected virtual void DeleteOldArchives(ArchiveManifest archiveManifest, Configuration configuration, List<PortabilitySetting> writtenPortabilitySettings)
        {
            var filesInDirectory = new List<string>();

            foreach (var savePath in GetSavePaths(configuration))
            {
                if (_archiveFileSystem.Directory.Exists(savePath))
                {
                    var files = _archiveFileSystem.Directory.GetFiles(savePath, "*", SearchOption.TopDirectoryOnly);

                    filesInDirectory.AddRange(files);
                }
            }

            // Save paths that differ only in case were already merged by GetSavePaths, and
            // Distinct removes files listed twice.
            filesInDirectory = filesInDirectory.Distinct().OrderBy(x => x).ToList();

            _logManager.WriteDebug("Files In Directory:");
            filesInDirectory.ForEach(x => { _logManager.WriteDebug("   " + x); });

            var filesToKeep = new List<string>();

            // With no manifest entries there is nothing to keep, so nothing is deleted rather than
            // risking removal of every candidate.
            if (archiveManifest == null || archiveManifest.Count == 0)
            {
                _logManager.WriteDebug("Manifest nulll or empty, will not delete");
                return;
            }

            // Each archive file and its companion ".manifest" file are kept under the path
            // recorded for that entry.
            foreach (var archiveGroupedByArchivePath in archiveManifest.Data.GroupBy(x => x.Path))
            {
                var archivePath = archiveGroupedByArchivePath.Key;

                filesToKeep.AddRange(archiveGroupedByArchivePath.Select(entry => _archiveFileSystem.Path.Combine(archivePath, entry.FileName)));

                filesToKeep.AddRange(archiveGroupedByArchivePath.Select(entry => _archiveFileSystem.Path.Combine(archivePath, entry.FileName + ".manifest")));
            }

            // Other files created during backup are also protected from deletion.
            filesToKeep.AddRange(archiveManifest.OtherFilesCreated);

            filesToKeep = filesToKeep.Select(x => x.Replace("/", "\\")).ToList();

            filesToKeep = filesToKeep.Distinct().OrderBy(x => x).ToList();

            _logManager.WriteDebug("Files To Keep:");
            filesToKeep.ForEach(x => { _logManager.WriteDebug("   " + x); });

            // Only settings whose backup wrote something contribute candidates, from both the
            // classic and the current naming schemes.
            var possibleFilesToDelete = new List<string>();
            foreach (var portabilitySetting in writtenPortabilitySettings)
            {
                possibleFilesToDelete.AddRange(_classicArchiveTranslator.PossibleFiles(portabilitySetting));
                possibleFilesToDelete.AddRange(_archiveGroupTranslator.PossibleFiles(portabilitySetting));
            }

            var wildcardPatternsToResolve = new List<string>();
            foreach (var possibleFileToDelete in possibleFilesToDelete)
            {
                //if it's got a wildcard, the it certainly can't be right without expanding the wild card and checking against filesInDirectory
                if (possibleFileToDelete.Contains("*"))
                {
                    // The pattern itself is added to the keep list so it never reaches deletion as
                    // a literal name. Only real directory files matching it become candidates.
                    filesToKeep.Add(possibleFileToDelete);
                    var wph = new WildcardPattern(possibleFileToDelete, WildcardOptions.IgnoreCase);
                    var files = filesInDirectory.Where(wph.IsMatch).ToArray();
                    wildcardPatternsToResolve.AddRange(files);
                }
            }
            possibleFilesToDelete.AddRange(wildcardPatternsToResolve);

            possibleFilesToDelete = possibleFilesToDelete.Select(x => x.Replace("/", "\\")).Distinct().OrderBy(x => x).ToList();

            // Removes every kept file from the candidates, ignoring case.
            var filesToDeleteOnlyPossible = possibleFilesToDelete.Except(filesToKeep, StringComparer.InvariantCultureIgnoreCase).ToList();

            filesInDirectory = filesInDirectory.Select(x => x.Replace("/", "\\")).Distinct().OrderBy(x => x).ToList();

            // Intersecting with the directory listing limits deletion to files that actually exist
            // in a save path.
            var filesToDelete = filesToDeleteOnlyPossible.Intersect(filesInDirectory, StringComparer.InvariantCultureIgnoreCase).ToList();

            _logManager.WriteDebug("Files To Delete:");
            filesToDelete.ForEach(x => { _logManager.WriteDebug("   " + x); });

            _logManager.WriteDebug("Deleting:");

            foreach (var file in filesToDelete)
            {
                //don't try to delete wildcards, even if it somehow slended through as a possible file
                if (file.Contains("*") == false && _archiveFileSystem.File.Exists(file))
                {
                    _logManager.WriteDebug("   " + file);
                    _archiveFileSystem.File.Delete(file);
                }
            }
        }

        [Log]
        protected virtual void UnlockFiles()
        {
            if (_settingsManager.PortabilityUnlockFilesEnabled == false)
            {
                _logManager.WriteInfo("skipping unlock files, PortabilityUnlockFilesEnabled == false");
                return;
            }

            // The setting is read as a non-generic collection and cast to strings. Null or empty
            // entries are dropped, so a list of only blank entries counts as no files.
            var files = _settingsManager.PortabilityUnlockFiles == null ? null : ((IEnumerable)_settingsManager.PortabilityUnlockFiles).Cast<string>().Where(x => string.IsNullOrEmpty(x) == false).ToList();

            if (files != null && files.Count > 0)
            {
                _logManager.WriteInfo("unlocking files");
                _fileUnlocker.UnlockFiles(files, _logManager, false);
            }
            else
            {
                _logManager.WriteInfo("skipping unlock files, no files specified in config entry PortabilityUnlockFiles");

                _logManager.WriteDebug("to unlock files, an entry listing the files to try to unlock must be included in the config file in the form:");

                _logManager.WriteDebug("<setting name=\"PortabilityUnlockFiles\" serializeAs=\"Xml\">");
                _logManager.WriteDebug("   <value>");
                _logManager.WriteDebug("      <ArrayOfString>");
                _logManager.WriteDebug("         <string>sample.txt</string>");
                _logManager.WriteDebug("      </ArrayOfString>");
                _logManager.WriteDebug("   </value>");
                _logManager.WriteDebug("</setting>");
            }
        }

        /// <summary>
        /// Save paths are lowercased with the invariant culture and made distinct. For example,
        /// "\\Srv\P" and "\\srv\p" give one entry, so each location is read or listed once.
        /// </summary>
        private IEnumerable<string> GetSavePaths(Configuration configuration)
        {
            return configuration.PortabilitySettings.Select(x => x.SavePath.ToLowerInvariant()).Distinct().ToList();
        }

        [Log]
        protected virtual void FixSavePaths(Configuration configuration)
        {
            foreach (var portabilitySetting in configuration.PortabilitySettings)
            {
                var savePath = portabilitySetting.SavePath;

                if (_archiveFileSystem.Path.IsCloud(savePath) && savePath.Contains(@"\"))
                {
                    var newSavePath = savePath?.Replace(@"\", "/");

                    _logManager.WriteDebug("fixing savepath '" + savePath + "' to '" + newSavePath + "'");

                    portabilitySetting.SavePath = newSavePath;
                }

                else if (!_archiveFileSystem.Path.IsCloud(savePath) && savePath.Contains("/"))
                {
                    var newSavePath = savePath?.Replace("/", @"\");

                    _logManager.WriteDebug("fixing savepath '" + savePath + "' to '" + newSavePath + "'");

                    portabilitySetting.SavePath = newSavePath;
                }
            }
        }

        private static bool HaveArchivesChanged(ArchiveManifest oldArchiveManifest, ArchiveManifest newArchiveManifest)
        {
            if (oldArchiveManifest == null && newArchiveManifest == null)
            {
                return false;
            }

            if (oldArchiveManifest == null || newArchiveManifest == null)
            {
                return true;
            }

            // Checking the counts first also keeps the indexed loop below within the bounds of the
            // old list.
            if (oldArchiveManifest.Data.Count != newArchiveManifest.Data.Count)
            {
                return true;
            }

            for (var index = 0; index < newArchiveManifest.Data.Count; index++)
            {
                var oldEntry = oldArchiveManifest.Data[index];
                var newEntry = newArchiveManifest.Data[index];

                if (oldEntry.FileName != newEntry.FileName)
                {
                    return true;
                }

                if (oldEntry.Path != newEntry.Path)
                {
                    return true;
                }

                if (oldEntry.Hash != newEntry.Hash)
                {
                    return true;
                }

                if (oldEntry.Changed)
                {
                    return true;
                }
            }

            return false;
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void LaunchModuleInSeparateSyncProcess()
        {
            var exe = _appPaths.ProfileUnityNetClientExe;

            var ini = _settingsManager.Ini;

            ini = ini?.Replace("/", @"\");

            // Quotes are stripped because the ini path is wrapped in quotes in the argument
            // string. An embedded quote would break that argument.
            ini = ini?.Replace("\"", string.Empty);

            _logManager.WriteDebug($" _settingsManager.Mode : {_settingsManager.Mode}");

            // Clears the Learn flag and keeps every other mode flag for the child process.
            var baseModeToRetain = _settingsManager.Mode & ~ConfigurationMode.Learn;
            _logManager.WriteDebug($" newMode : {baseModeToRetain}");

            // A combined flags value prints as "A, B". Removing spaces gives "A,B", which keeps it
            // as one argument on the command line.
            var baseModeAsString = baseModeToRetain.ToString().Replace(" ", "");

            _logManager.WriteDebug(" newModeAsString : " + baseModeAsString);

            var args = $"/LogPerModule False /Mode {baseModeAsString} /Module {BrisaTec.ProfileUnity.Client.Model.Module.PortabilitySettings} /SyncModule True /Ini \"{ini}\"";

            _logManager.WriteDebug("exe  : " + exe);
            _logManager.WriteDebug("args : " + args);

            _triggerExeCommand.RunDeelevated(exe, args);
        }
    }
}
