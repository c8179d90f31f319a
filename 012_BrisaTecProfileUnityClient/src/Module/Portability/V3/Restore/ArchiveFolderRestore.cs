using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Misc;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Win;
using FileSystemCategory = BrisaTec.Sys.Io.Cloud.FileSystemCategory;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore
{
    internal class ArchiveFolderRestore : IArchiveFolderRestore
    {
        readonly IArchiveCompressionInfoTranslator _archiveCompressionInfoTranslator;
        readonly ICloudFileSystemReadWrite _archiveFileSystem;
        readonly ICommandLineManager _commandLineManager;
        readonly IFileMetricTracker _fileMetricTracker;
        readonly IWinFileSystem _localFileSystem;
        readonly ILogManager _logManager;
        readonly ILouCompressionManager _louCompressionManager;
        readonly IFilesystemSearch _safeFilesystemSearch;
        readonly IPortabilitySettings _settingsManager;
        readonly IComputerInfo _computerInfo;

        public ArchiveFolderRestore(ILogManager logManager, ICommandLineManager commandLineManager, ILouCompressionManager louCompressionManager, IPortabilitySettings settingsManager, IArchiveCompressionInfoTranslator archiveCompressionInfoTranslator, IFileMetricTracker fileMetricTracker, IFilesystemSearch safeFilesystemSearch, IWinFileSystem localFileSystem, ICloudFileSystemReadWrite archiveFileSystem, IComputerInfo computerInfo)
        {
            _logManager = logManager;
            _commandLineManager = commandLineManager;
            _louCompressionManager = louCompressionManager;
            _settingsManager = settingsManager;
            _archiveCompressionInfoTranslator = archiveCompressionInfoTranslator;
            _fileMetricTracker = fileMetricTracker;
            _safeFilesystemSearch = safeFilesystemSearch;
            _localFileSystem = localFileSystem;
            _archiveFileSystem = archiveFileSystem;
            _computerInfo = computerInfo;
        }

        [Log(Level = MessageLevel.Info)]
        public virtual void Restore(IList<FolderArchive> folderArchives, ArchiveManifest userProfileArchiveManifest, 
            ArchiveManifest archiveArchiveManifest)
        {
            var folderArchivesSafe = new List<FolderArchive>();

            // make sure archive exists

            foreach (var folderArchive in folderArchives)
            {
                if (DoesArchiveExist(folderArchive))
                {
                    folderArchivesSafe.Add(folderArchive);
                }
                else
                {
                    _logManager.WriteInfo($"folder archive {folderArchive.FileName} not found, skipping");
                }
            }

            // Attributes are captured before deletion and extraction, because both can create the
            // folder or change its attributes. Only folders that already exist are recorded, so
            // folders created during extraction keep whatever attributes they end up with.
            var folderPathAttributes = new Dictionary<string, FileAttributes>();
            // Several archives can target one folder; Distinct keeps Dictionary.Add from throwing
            // on a duplicate key.
            var paths = folderArchivesSafe.Select(x => x.FolderPath).Distinct();
            foreach (var path in paths)
            {
                if (_localFileSystem.Directory.Exists(path))
                    folderPathAttributes.Add(path, _localFileSystem.File.GetAttributes(path));
            }

            // Delete patterns are applied only for archives that will actually be restored, so a
            // folder whose archive hash matches keeps its current content. Identical (folder,
            // pattern) pairs are collapsed, so a pattern shared by two archives of the same folder
            // runs once. All deletions finish before any extraction starts, so a later archive's
            // delete patterns never remove files an earlier archive just extracted.
            foreach (var kvp in folderArchivesSafe
                .Where(x => !SkipRestore(x, userProfileArchiveManifest, archiveArchiveManifest))
                .SelectMany(x => x.DeletePatterns, (x, z) => new {x.FolderPath, Pattern = z}).Distinct().GroupBy(x => x.FolderPath, x => x.Pattern)
                .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList()))
            {
                var fullFolderPath = kvp.Key;
                foreach (var pattern in kvp.Value)
                {
                    Delete(pattern, fullFolderPath);
                }
            }

            foreach (var folderArchive in folderArchivesSafe)
            {
                // Any failure for one archive is logged and rethrown, which stops restoring the
                // remaining archives and skips the attribute restore below.
                try
                {
                    _fileMetricTracker.Start(folderArchive.File);
                    Restore(folderArchive, userProfileArchiveManifest, archiveArchiveManifest);
                    _fileMetricTracker.Finish(folderArchive.File);
                }
                catch 
                {
                    _logManager.WriteFatal("a fatal error occured while processing file " + folderArchive.File);
                    throw;
                }
            }

            // Attribute restore runs last so extraction cannot overwrite it. A folder removed in
            // the meantime is skipped, and a failure is only logged so one folder cannot abort the
            // logon restore.
            foreach (var kvp in folderPathAttributes)
            {
                if (!_localFileSystem.Directory.Exists(kvp.Key))
                    continue;

                try
                {
                    _localFileSystem.File.SetAttributes(kvp.Key, kvp.Value);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("unable to restore attributes on " + kvp.Key + ".  Message: " + ex.Message);
                }
            }
        }

        [Log(Level = MessageLevel.Info, Args = true)]
        public virtual void Delete(string deletePattern, string folderPath)
        {
            try
            {
                var thePath = folderPath;
                var pattern = deletePattern;

                // A trailing backslash is appended so the folder path always ends in a separator
                // before it is searched.
                if (!thePath.EndsWith("\\"))
                    thePath += "\\";

                _logManager.WriteDebug("thePath  = " + thePath);
                _logManager.WriteDebug("pattern  = " + pattern);

                // Directories are deleted before and after the files. The first pass removes
                // matching folders whole. The second clears folders that match the pattern and
                // that the first pass could not remove while the files inside them still existed.
                DeleteDirectories(thePath, pattern);
                DeleteFiles(thePath, pattern);
                DeleteDirectories(thePath, pattern);
            }
            catch
            {
                _logManager.WriteFatal("a fatal error occured while processing folder path / pattern " + folderPath + " " + deletePattern);
                throw;
            }
        }

        [Log]
        protected virtual void Restore(FolderArchive folderArchive, ArchiveManifest userProfileArchiveManifest,
            ArchiveManifest archiveArchiveManifest)
        {
            _logManager.WriteInfo(
                folderArchive
                );

            if (SkipRestore(folderArchive, userProfileArchiveManifest, archiveArchiveManifest))
                return;

            Extract(folderArchive);
        }

        [Log]
        protected virtual bool DoesArchiveExist(FolderArchive folderArchive)
        {
            // If the recorded file is missing, each alternative name is checked in order. The
            // FolderArchive is repointed at every alternative that exists, so when several exist
            // the last one found wins. The archive counts as present only if at least one
            // alternative exists.
            if (!_archiveFileSystem.File.Exists(folderArchive.File))
            {
                var foundAlternative = false;

                foreach (var alt in _archiveCompressionInfoTranslator.AlternativeFiles(folderArchive.File))
                    if (_archiveFileSystem.File.Exists(alt))
                    {
                        foundAlternative = true;
                        folderArchive.ChangeFile(alt);
                    }

                if (!foundAlternative)
                    return false;
            }

            return true;
        }

        [Log]
        protected virtual void Extract(FolderArchive folderArchive)
        {
            // The first failure is kept and rethrown when no retention copy extracts. The caller
            // then sees the error from the primary archive, not from the last retention attempt.
            Exception caughtException;
            try
            {
                ExtractBase(folderArchive);
                return;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("an error was caught while trying to Extract " + ex.GetType().Name + " " + ex.Message + ", will attempt with retention folder content");
                caughtException = ex;
            }

            // get retention dir
            var retentionDir = _archiveFileSystem.Path.GetDirectoryName(folderArchive.File);
            _logManager.WriteDebug("retentionDir : " + retentionDir);
            retentionDir = _archiveFileSystem.Path.Combine(retentionDir, "Retention");

            if (!_archiveFileSystem.Directory.Exists(retentionDir))
            {
                _logManager.WriteError("no retention folder '" + retentionDir + "' was found, will throw original exception");
                throw caughtException;
            }

            //Get list of retention sub-folders
            //sort descending - newest first
            var retentionSubFolders = _archiveFileSystem.Directory.GetDirectories(retentionDir, "*", SearchOption.TopDirectoryOnly).OrderByDescending(x => x).ToList();

            if (retentionSubFolders.Count == 0)
            {
                _logManager.WriteError("no retention folder sub dirs under '" + retentionDir + "', will throw original exception");
                throw caughtException;
            }

            // Only the file name is kept, because each retention subfolder holds a copy under the
            // same name as the primary archive.
            var fileName = _archiveFileSystem.Path.GetFileName(folderArchive.File);
            _logManager.WriteDebug("fileName : " + fileName);

            // A copy that fails to extract is only logged, and the next older copy is tried.
            // Extracting into the same folder again can layer files on top of a partial earlier
            // extraction.
            foreach (var retentionSubFolder in retentionSubFolders)
            {
                var newFile = _archiveFileSystem.Path.Combine(retentionSubFolder, fileName);
                if (!_archiveFileSystem.File.Exists(newFile))
                {
                    _logManager.WriteWarning("could not find new file : " + newFile + ", trying next");
                    continue;
                }

                _logManager.WriteDebug("trying newFile : " + newFile);

                // The FolderArchive is repointed before each attempt and is not reset afterwards.
                // After this method returns or throws, File refers to the last retention copy that
                // was tried.
                folderArchive.ChangeFile(newFile);

                try
                {
                    ExtractBase(folderArchive);
                    _logManager.WriteDebug("successfully extracted newFile : " + newFile + ", done");
                    return;
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("an error was caught while trying to Extract in retention folder, " + ex.GetType().Name + " " + ex.Message);
                }
            }
            _logManager.WriteError("unable to Extract, will throw original exception");
            throw caughtException;
        }

        [Log]
        protected virtual void ExtractBase(FolderArchive folderArchive)
        {
            // The target folder is created up front because it may not exist yet or may have been
            // removed by a delete pattern.
            if (!_localFileSystem.Directory.Exists(folderArchive.FolderPath))
            {
                _logManager.WriteDebug("folderArchive.FolderPath does not exist, creating: " + folderArchive.FolderPath);
                _localFileSystem.Directory.CreateDirectory(folderArchive.FolderPath);
            }

            // Cloud archives that are not .lou are downloaded to a temp folder first and then
            // extracted from the local copy, while .lou archives from the cloud are extracted
            // straight from the read stream.
            if (_archiveFileSystem.Path.Category(folderArchive.File) == FileSystemCategory.Cloud && !folderArchive.File.EndsWith(".lou"))
            {
                _logManager.WriteDebug("staging archive before extraction because cloud and not .lou");

                // A fresh GUID-named folder under %temp% keeps concurrent restores from sharing a
                // staging path. The finally block always removes it, whether extraction succeeds
                // or throws.
                var temp = _localFileSystem.Path.Combine(
                        Environment.ExpandEnvironmentVariables("%temp%"),
                        Guid.NewGuid().ToString());

                try
                {
                    if (_localFileSystem.Directory.Exists(temp))
                        _localFileSystem.Directory.Delete(temp, true);

                    _localFileSystem.Directory.CreateDirectory(temp);
                    var tempFile = _localFileSystem.Path.Combine(temp, _localFileSystem.Path.GetFileName(folderArchive.File));
                    _archiveFileSystem.File.Download(folderArchive.File, tempFile, true);

                    // On hosts with the Remote Desktop Services role, extraction runs at Normal
                    // priority instead of the configured boost, so one user's logon does not
                    // starve other sessions.
                    var winPriorityClass = _computerInfo.IsRemoteDesktopServicesRoleInstalled
                        ? ProcessPriorityClass.Normal
                        : _settingsManager.BoostProcessPriority_7z;

                    _louCompressionManager.Extract(tempFile, folderArchive.FolderPath, _settingsManager.PortabilityCopyBufferSize, winPriorityClass);
                }
                finally
                {
                    if (_localFileSystem.Directory.Exists(temp))
                        _localFileSystem.Directory.Delete(temp, true);
                }
            }
            else if (_archiveFileSystem.Path.Category(folderArchive.File) == FileSystemCategory.Cloud && folderArchive.File.EndsWith(".lou"))
            {
                _logManager.WriteDebug("extracting direct from archive (cloud)");

                using (var stream = _archiveFileSystem.File.OpenReadFileStream(folderArchive.File))
                {
                    _louCompressionManager.ExtractViaStream(stream, folderArchive.FolderPath, _settingsManager.PortabilityCopyBufferSize);
                }
            }
            else
            {
                _logManager.WriteInfo("extracting from archive");

                var winPriorityClass = _computerInfo.IsRemoteDesktopServicesRoleInstalled
                    ? ProcessPriorityClass.Normal
                    : _settingsManager.BoostProcessPriority_7z;

                _louCompressionManager.Extract(folderArchive.File, folderArchive.FolderPath, _settingsManager.PortabilityCopyBufferSize, winPriorityClass);
            }
        }

        [Log(Args = true)]
        protected virtual void DeleteDirectories(string path, string pattern)
        {
            try
            {
                var dirs = new List<string>();

                _safeFilesystemSearch.GetDirectories(path, pattern, SearchOption.AllDirectories, dirs);

                foreach (var dir in dirs)
                {
                    // When a plain delete fails, ReadOnly, Hidden and System are cleared on the
                    // folder itself and one more delete is tried. Anything that still fails is
                    // silently ignored, so delete patterns are best effort.
                    try
                    {
                        _localFileSystem.Directory.Delete(dir, true);
                    }
                    catch
                    {
                        if (!_localFileSystem.Directory.Exists(dir))
                            continue;

                        try
                        {
                            var attributes = _localFileSystem.Directory.GetAttributes(dir);
                            attributes &= ~FileAttributes.ReadOnly;
                            attributes &= ~FileAttributes.Hidden;
                            attributes &= ~FileAttributes.System;
                            _localFileSystem.Directory.SetAttributes(dir, attributes);

                            _localFileSystem.Directory.Delete(dir, true);
                        }
                        catch { /* ignored */ }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("caught exception while trying to delete folders: " + ex.GetType().Name + " " + ex.Message);
            }
        }

        [Log(Args = true)]
        protected virtual void DeleteFiles(string path, string pattern)
        {
            try
            {
                var files = new List<string>();

                _safeFilesystemSearch.GetFiles(path, pattern, SearchOption.AllDirectories, files);

                foreach (var file in files)
                {
                    // This follows the same retry rule as folders: clear ReadOnly, Hidden and
                    // System, then try once more and ignore any failure.
                    try
                    {
                        _localFileSystem.File.Delete(file);
                    }
                    catch
                    {
                        if (!_localFileSystem.File.Exists(file))
                            continue;

                        try
                        {
                            var attributes = _localFileSystem.File.GetAttributes(file);
                            attributes &= ~FileAttributes.ReadOnly;
                            attributes &= ~FileAttributes.Hidden;
                            attributes &= ~FileAttributes.System;
                            _localFileSystem.File.SetAttributes(file, attributes);

                            _localFileSystem.File.Delete(file);
                        }
                        catch { /* ignored */ }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("caught exception while trying to delete files: " + ex.GetType().Name + " " + ex.Message);
            }
        }

        [Log]
        protected virtual bool SkipRestore(FolderArchive folderArchive, ArchiveManifest userProfileArchiveManifest, ArchiveManifest archiveArchiveManifest)
        {
            // global disable hashing, never skip restore
            if (_settingsManager.PortabilityDisableHashing)
            {
                _logManager.WriteDebug("config disable hashing is true, will not skip restore");
                return false;
            }

            // global forced restore, never skip restore
            if (_settingsManager.PortabilityForceRestore)
            {
                _logManager.WriteDebug("config force restore is true, will not skip restore");
                return false;
            }

            // archive forced restore, never skip restore
            if (folderArchive.ForceRestore)
            {
                _logManager.WriteDebug("ini force restore is true, will not skip restore");
                return false;
            }

            string userProfileHash = null;
            string archiveHash = null;

            // The "== true" comparison turns a null manifest (a null result from ?.) into false,
            // so the hash stays null.
            if (userProfileArchiveManifest?.ContainsKey(folderArchive.Path, folderArchive.FileName) == true)
                userProfileHash = userProfileArchiveManifest[folderArchive.Path, folderArchive.FileName];

            if (archiveArchiveManifest?.ContainsKey(folderArchive.Path, folderArchive.FileName) == true)
                archiveHash = archiveArchiveManifest[folderArchive.Path, folderArchive.FileName];

            _logManager.WriteDebug("folderArchive.Path     : " + folderArchive.Path);
            _logManager.WriteDebug("folderArchive.FileName : " + folderArchive.FileName);
            _logManager.WriteDebug("md5UserProfileManifest : " + (userProfileHash ?? "<NULL>"));
            _logManager.WriteDebug("md5ArchiveManifest     : " + (archiveHash ?? "<NULL>"));

            // Two null hashes never count as a match. If either manifest is null or lacks the
            // entry, the archive is restored.
            if (userProfileHash == archiveHash && userProfileHash != null)
            {
                _logManager.WriteInfo("skipping, md5's are the same");
                return true;
            }

            return false;
        }
    }
}
