/*
 * Restores profile archives at logon and saves them at logoff, one archive per portability setting
 * whose filter passes. At logon it reads the ProfileUnity.lrts manifest from the user profile,
 * then translates each setting into a ClassicArchive and restores it. At logoff it first unlocks
 * configured files and then backs up each setting. Next it writes the resulting manifest to every
 * distinct archive path and to the user profile, and finally deletes candidate archive files that
 * the new manifest no longer lists. Errors in a single setting are rethrown unless SuppressErrors
 * is set; in that case they are recorded and the next setting is processed.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup;
using BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Path = System.IO.Path;
using PortabilityModule = BrisaTec.ProfileUnity.Client.Model.Module;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class PortabilityModuleV2 : IPortabilityModuleV2
    {
        private readonly IArchiveGroupTranslator _archiveGroupTranslator;
        private readonly IClassicArchiveBackup _classicArchiveBackup;
        private readonly IClassicArchiveLrtsSerializer _classicArchiveLrtsSerializer;
        private readonly IClassicArchiveRestore _classicArchiveRestore;
        private readonly IClassicArchiveTranslator _classicArchiveTranslator;
        private readonly IFileUnlocker _fileUnlocker;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IPortabilitySettings _settingsManager;

        public PortabilityModuleV2(ILogManager logManager, IFilterModule filterModule,
            IClassicArchiveTranslator classicArchiveTranslator, IClassicArchiveBackup classicArchiveBackup,
            IClassicArchiveRestore classicArchiveRestore, IClassicArchiveLrtsSerializer classicArchiveLrtsSerializer,
            IArchiveGroupTranslator archiveGroupTranslator, IPortabilitySettings settingsManager, IFileUnlocker fileUnlocker)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _classicArchiveTranslator = classicArchiveTranslator;
            _classicArchiveBackup = classicArchiveBackup;
            _classicArchiveRestore = classicArchiveRestore;
            _classicArchiveLrtsSerializer = classicArchiveLrtsSerializer;
            _archiveGroupTranslator = archiveGroupTranslator;
            _settingsManager = settingsManager;
            _fileUnlocker = fileUnlocker;
        }

        #region methods

        /// <summary>
        /// The gate stops at the first passing filter, and each filter is evaluated again per
        /// setting. With the per-setting ProcessLogon shown here, the result is true only when a
        /// setting hit a suppressed error, because a successful restore returns false.
        /// </summary>
        public virtual bool Logon(Client.Common.Model.Configuration configuration, bool performMappedDriveRefresh,
            bool performDesktopRefresh, string ini)
        {
            var logonPerformed = false;

            if (ShouldLogonBePerformed(configuration.PortabilitySettings))
            {
                logonPerformed = ProcessLogon(configuration);
            }

            return logonPerformed;
        }

        /// <summary>
        /// Runs the whole logoff only when at least one filter passes. Settings that fail their own
        /// filter inside are still translated, so their archive file names are collected.
        /// </summary>
        public virtual void Logoff(Client.Common.Model.Configuration configuration)
        {
            if (ShouldLogoffBePerformed(configuration.PortabilitySettings))
            {
                ProcessLogoff(configuration);
            }
        }

        public virtual bool PostLogon(Client.Common.Model.Configuration configuration, bool performMappedDriveRefresh,
            bool performDesktopRefresh)
        {
            // V2 does not support post login
            _logManager.WriteWarning("PortabilityModuleV2 does not support post login");

            return (false);
        }

        /// <summary>
        /// Any stops at the first setting whose filter passes. An empty settings list yields false,
        /// so nothing runs.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<PortabilitySetting> portabilitySetting)
        {
            return (portabilitySetting.Any(x => _filterModule.Process(x.Filter)));
        }

        private bool ShouldLogoffBePerformed(IEnumerable<PortabilitySetting> portabilitySetting)
        {
            return (portabilitySetting.Any(x => _filterModule.Process(x.Filter)));
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual bool ProcessLogon(Client.Common.Model.Configuration configuration)
        {
            // An unset userprofile variable gives an empty prefix, so the manifest path becomes
            // the relative name ProfileUnity.lrts.
            var manifestArchiveLrts = _classicArchiveLrtsSerializer.Deserialize(
                Path.Combine(Environment.GetEnvironmentVariable("userprofile") ?? "", "ProfileUnity.lrts"));

            var logonPerformed = false;

            // Every setting is visited even after one returns true, so one suppressed failure does
            // not stop the others.
            foreach (var portabilitySetting in configuration.PortabilitySettings)
            {
                if (ProcessLogon(portabilitySetting, configuration, manifestArchiveLrts))
                {
                    logonPerformed = true;
                }
            }

            return (logonPerformed);
        }

        /// <summary>
        /// The order of steps matters. Files are unlocked before any backup, and every setting is
        /// translated so that possibleFiles holds every archive path. The manifest is built only
        /// from the archives produced, and deletion runs last against that manifest.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogoff(Client.Common.Model.Configuration configuration)
        {
            // file system provider filesystemObject already cleaned so we must redefine this to delete old archive files
            var possibleFiles = new List<string>();
            // Only settings that produced or kept an archive feed the deletion candidates. The
            // files of a setting that errored or was filtered out are therefore left in place.
            var writtenPortabilitySettings = new List<PortabilitySetting>();
            UnlockFiles();

            var classicArchives = new List<ClassicArchive>();
            foreach (var portabilitySetting in configuration.PortabilitySettings)
            {
                var classicArchive = ProcessLogoff(portabilitySetting, configuration, possibleFiles);

                // Null entries stay in the list; WriteLrts skips them when collecting paths.
                classicArchives.Add(classicArchive);

                if (classicArchive != null)
                {
                    writtenPortabilitySettings.Add(portabilitySetting);
                }
            }

            var manifestArchiveLrts = WriteLrts(classicArchives);

            DeleteOldArchives(manifestArchiveLrts, configuration, possibleFiles, writtenPortabilitySettings);
        }

        /// <summary>
        /// Returns false both when the filter fails and after a successful restore; true means an
        /// exception was caught and suppressed. Translate fills the new archive in place, and
        /// Restore receives the user-profile manifest that was read once for the whole logon.
        /// </summary>
        [Log]
        protected virtual bool ProcessLogon(PortabilitySetting portabilitySetting,
            Client.Common.Model.Configuration configuration, ArchiveLrts userProfileArchiveLrts)
        {
            try
            {
                _logManager.WriteDebug(portabilitySetting);

                if (!_filterModule.Process(portabilitySetting.Filter))
                {
                    // check filter
                    _logManager.WriteDebug("Filter == false, will not process");
                    return (false);
                }

                var classicArchive = new ClassicArchive();
                _classicArchiveTranslator.Translate(portabilitySetting, configuration, classicArchive);
                _classicArchiveRestore.Restore(classicArchive, userProfileArchiveLrts);

                return (false);
            }
            catch (Exception e)
            {
                // With SuppressErrors off, throw rethrows with the original stack and ends the
                // whole logon loop.
                if (!_settingsManager.SuppressErrors)
                {
                    throw;
                }

                ModuleErrorHandler.AddHandledModuleError(Model.Module.PortabilitySettings, e, portabilitySetting.Uid);
                _logManager.WriteError("An otherwise fatal error has been caught (processing will continue).  The error was:");
                _logManager.WriteError(e);
                return (true);
            }
        }

        /// <summary>
        /// Returns the archive when it belongs in the new manifest, otherwise null. Translation
        /// runs before the filter check, so a filtered-out setting still adds its File to
        /// possibleFiles.
        /// </summary>
        [Log]
        protected virtual ClassicArchive ProcessLogoff(PortabilitySetting portabilitySetting,
            Client.Common.Model.Configuration configuration, List<string> possibleFiles)
        {
            try
            {
                _logManager.WriteDebug(portabilitySetting);

                var classicArchive = new ClassicArchive();
                _classicArchiveTranslator.Translate(portabilitySetting, configuration, classicArchive);

                possibleFiles.Add(classicArchive.File); // passed in as reference parameter to accumulate possible files

                if (!_filterModule.Process(portabilitySetting.Filter))
                {
                    // check filter
                    _logManager.WriteDebug("Filter == false, will not process");
                    return (null);
                }

                // The previous manifest for backup comes from this archive's own save folder,
                // whereas logon reads the copy in the user profile.
                var manifestArchiveLrts =
                    _classicArchiveLrtsSerializer.Deserialize(Path.Combine(classicArchive.Path, "ProfileUnity.lrts"));

                // If Create returns false and Md5 is still null, the archive is left out of the
                // manifest. Its file is then no longer in the keep set and can be deleted.
                if (!(_classicArchiveBackup.Create(classicArchive, manifestArchiveLrts) || classicArchive.Md5 != null))
                {
                    // only return the archive if it was processed or an md5 was previously calculated
                    return (null);
                }

                return (classicArchive);
            }
            catch (Exception e)
            {
                if (!_settingsManager.SuppressErrors)
                {
                    throw;
                }

                ModuleErrorHandler.AddHandledModuleError(Model.Module.PortabilitySettings, e,
                    portabilitySetting.Uid);
                _logManager.WriteError("An otherwise fatal error has been caught (processing will continue).  The error was:");
                _logManager.WriteError(e);
                // A suppressed error yields null, which leaves the setting out of both the
                // manifest and writtenPortabilitySettings.
                return (null);
            }
        }

        /// <summary>
        /// Builds one manifest from all archives and serializes the same object once per distinct
        /// archive Path, changing its Path before each write. For example, archives in C:\A and
        /// C:\B give writes to C:\A, C:\B and then the user profile. The returned object keeps the
        /// user-profile Path. When nothing would be listed it returns null, so no manifest is
        /// written and DeleteOldArchives returns early.
        /// </summary>
        [Log]
        protected virtual ArchiveLrts WriteLrts(List<ClassicArchive> classicArchives)
        {
            var archiveLrts = _classicArchiveLrtsSerializer.Translate(classicArchives);

            if (archiveLrts == null || archiveLrts.PathMdFives.Count == 0)
            {
                // check to ensure there is something in the lrts before writing it
                return (null);
            }

            // Distinct compares Path strings case-sensitively, so paths that differ only in case
            // are each written.
            var paths = classicArchives.Where(x => x != null).Select(x => x.Path).Distinct();

            foreach (var path in paths)
            {
                archiveLrts.Path = path;

                _classicArchiveLrtsSerializer.Serialize(archiveLrts);
            }

            // make sure there is always a copy in the user profile (because this is where portabilty will look for it)
            archiveLrts.Path = Environment.GetEnvironmentVariable("userprofile");
            _classicArchiveLrtsSerializer.Serialize(archiveLrts);

            return (archiveLrts);
        }

        /// <summary>
        /// Deletes candidate files of the written settings that the manifest does not list. Every
        /// comparison uses lower-cased full paths. For example, with manifest entry C:\Save -&gt;
        /// a.zip and candidates c:\save\a.zip and c:\save\b.zip, only b.zip is deleted, and only if
        /// it exists.
        /// </summary>
        [Log]
        protected virtual void DeleteOldArchives(ArchiveLrts archiveLrts, Client.Common.Model.Configuration configuration,
            List<string> possibleFiles, List<PortabilitySetting> writtenPortabilitySettings)
        {
            // list directory filesystemObject
            var directoryFiles = new List<string>();
            // Save paths are lower-cased before Distinct, so differently cased spellings are
            // listed once. This directory listing is written only to the debug log.
            foreach (var directory in configuration.PortabilitySettings.Select(x => x.SavePath.ToLowerInvariant())
                         .Distinct().ToList())
            {
                if (System.IO.Directory.Exists(directory))
                {
                    var files = System.IO.Directory.GetFiles(directory, "*", SearchOption.TopDirectoryOnly);
                    directoryFiles.AddRange(files);
                }
            }

            directoryFiles = directoryFiles.Select(x => x.ToLowerInvariant()).Distinct().OrderBy(x => x).ToList();
            _logManager.WriteDebug("Files In Directory:");
            directoryFiles.ForEach(x => _logManager.WriteDebug($"   {x}"));

            // build set of kept files
            var keepFiles = new List<string>();
            // The early return means nothing is deleted unless there is a non-empty manifest to
            // compare against.
            if (archiveLrts == null || archiveLrts.PathMdFives.Count == 0)
            {
                _logManager.WriteDebug("Manifest nulll or empty, will not delete");
                return;
            }

            // For each manifest path, every listed archive file is kept, plus the manifest file in
            // that same folder.
            foreach (var pathMd5S in archiveLrts.PathMdFives)
            {
                var path = pathMd5S.Path;

                keepFiles.AddRange(pathMd5S.ArchiveMdFives.Keys.Select(file => Path.Combine(path, file)));
                keepFiles.Add(Path.Combine(path, "ProfileUnity.lrts"));
            }

            keepFiles = keepFiles.Select(x => x.ToLowerInvariant()).Distinct().OrderBy(x => x).ToList();
            _logManager.WriteDebug("Files To Keep:");
            keepFiles.ForEach(x => _logManager.WriteDebug($"   {x}"));

            // build set of deleted files
            // covers settings that were turned off and never turned back on, whose files would otherwise never be deleted
            var possiblePortabilitySettingFiles = new List<string>();
            foreach (var portabilitySetting in writtenPortabilitySettings)
            {
                possiblePortabilitySettingFiles.AddRange(_classicArchiveTranslator.PossibleFiles(portabilitySetting));
                possiblePortabilitySettingFiles.AddRange(_archiveGroupTranslator.PossibleFiles(portabilitySetting));
            }

            var wildcardFiles = new List<string>();
            foreach (var possiblePortabilitySettingFile in possiblePortabilitySettingFiles)
            {
                // A pattern containing '*' is expanded with Directory.GetFiles in its own
                // directory only, not in subfolders. The pattern string itself goes to keepFiles,
                // and its matches become delete candidates.
                if (possiblePortabilitySettingFile.Contains("*")) // if wildcard '*'
                {
                    keepFiles.Add(possiblePortabilitySettingFile); // don't delete it
                    var files = System.IO.Directory.GetFiles(
                        Path.GetDirectoryName(possiblePortabilitySettingFile) ?? "",
                        Path.GetFileName(possiblePortabilitySettingFile) ?? "",
                        SearchOption.TopDirectoryOnly);
                    wildcardFiles.AddRange(files);
                }
            }

            possiblePortabilitySettingFiles.AddRange(wildcardFiles);

            possiblePortabilitySettingFiles = possiblePortabilitySettingFiles.Select(x => x.ToLowerInvariant()).Distinct()
                .OrderBy(x => x).ToList();

            // Except yields the distinct candidates that are absent from keepFiles, keeping the
            // sorted order of the candidates.
            var deleteFiles = possiblePortabilitySettingFiles.Except(keepFiles).ToList();

            // now delete the files
            _logManager.WriteDebug("Deleting:");
            foreach (var file in deleteFiles)
            {
                // The existence check skips candidates that were never written, so only files that
                // are present are logged and deleted.
                if (System.IO.File.Exists(file))
                {
                    _logManager.WriteDebug($"   {file}");
                    System.IO.File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Unlocks files only when the setting is enabled and at least one non-empty name is
        /// configured. Cast&lt;string&gt; requires every configured entry to be a string.
        /// </summary>
        [Log]
        protected virtual void UnlockFiles()
        {
            if (!_settingsManager.PortabilityUnlockFilesEnabled)
            {
                _logManager.WriteInfo("skipping unlock files, PortabilityUnlockFilesEnabled == false");
                return;
            }

            var files = _settingsManager.PortabilityUnlockFiles == null
                ? null
                : _settingsManager.PortabilityUnlockFiles.Cast<string>().Where(x => !string.IsNullOrEmpty(x)).ToList();

            if (files != null && files.Count > 0)
            {
                _logManager.WriteInfo("unlocking files");
                _fileUnlocker.UnlockFiles(files, _logManager, false); // whatever is returned is, irrelevant
            }
            else
            {
                _logManager.WriteInfo("skipping unlock files, no files specified");
            }
        }

        #endregion methods
    }
}
