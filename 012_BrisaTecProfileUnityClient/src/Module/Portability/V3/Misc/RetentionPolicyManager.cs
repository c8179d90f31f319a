/*
 * Keeps dated copies of the backup folders named in an archive manifest. Process gathers the
 * distinct folder paths from the manifest's Data and a Retention subfolder under each; with zero
 * copies to keep it removes every Retention folder outright, otherwise it first copies each
 * folder's top-level files into Retention\<timestamp> and then trims each Retention folder to the
 * newest copiesToRetain subfolders by creation time. Backup runs before Cleanup, so the copy just
 * made counts toward the limit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Win;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Misc
{
    internal class RetentionPolicyManager : IRetentionPolicyManager
    {
        internal const string RetentionFolder = "Retention";
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;
        private readonly IDateTimeNowProvider _dateTimeNowProvider;
        private readonly ILogManager _logManager;

        public RetentionPolicyManager(ILogManager logManager, IDateTimeNowProvider dateTimeNowProvider,
            ICloudFileSystemReadWrite archiveFileSystem)
        {
            _logManager = logManager;
            _dateTimeNowProvider = dateTimeNowProvider;
            _archiveFileSystem = archiveFileSystem;
        }

        [Log(Level = MessageLevel.Info)]
        public virtual void Process(ArchiveManifest archiveManifest, int copiesToRetain)
        {
            // A negative count is treated as zero, which deletes all retained copies.
            if (copiesToRetain < 0)
            {
                copiesToRetain = 0;
            }
            _logManager.WriteDebug("copiesToRetain = " + copiesToRetain);
            // Distinct keeps a folder shared by several manifest entries from being backed up
            // twice in one run.
            var backupPathList = archiveManifest.Data.Select(x => x.Path).Distinct().ToList();
            var retentionPathList = archiveManifest.Data.Select(
                    x => _archiveFileSystem.Path.Combine(x.Path, RetentionFolder)).Distinct()
                .ToList();
            if (backupPathList.Count > 0)
            {
                _logManager.WriteDebug("paths:");
                backupPathList.ForEach(x => _logManager.WriteDebug("   " + x));
            }
            // No new copy is made in this branch; only existing Retention folders are removed.
            if (copiesToRetain == 0)
            {
                foreach (var retentionPath in retentionPathList)
                {
                    if (_archiveFileSystem.Directory.Exists(retentionPath))
                    {
                        _archiveFileSystem.Directory.Delete(retentionPath, true);
                    }
                }
            }
            else
            {
                // Example: with copiesToRetain 3 and three dated folders already present, Backup
                // adds a fourth and Cleanup then deletes the oldest, leaving three.
                Backup(backupPathList);
                Cleanup(retentionPathList, copiesToRetain);
            }
        }

        [Log]
        private void Backup(IEnumerable<string> sourcePaths)
        {
            foreach (var sourcePath in sourcePaths)
            {
                Backup(sourcePath);
            }
        }

        [Log(Args = true)]
        private void Backup(string sourcePath)
        {
            if (!_archiveFileSystem.Directory.Exists(sourcePath))
            {
                _logManager.WriteDebug("sourcePath does not exist, skipping");
                return;
            }
            // The name runs from year down to milliseconds, so names sort in time order; two
            // backups of one folder in the same millisecond share the folder and the second
            // overwrites the first's files.
            var folderName = _dateTimeNowProvider.Now.ToString("yyyyMMddHHmmssfff");
            var destinationPath = _archiveFileSystem.Path.Combine(
                _archiveFileSystem.Path.Combine(sourcePath, RetentionFolder),
                folderName);
            if (!_archiveFileSystem.Directory.Exists(destinationPath))
            {
                _archiveFileSystem.Directory.CreateDirectory(destinationPath);
            }
            // Only top-level files are copied, so the Retention subfolder and its earlier copies
            // are never nested into a new copy.
            var fileList = _archiveFileSystem.Directory.GetFiles(sourcePath, "*.*", SearchOption.TopDirectoryOnly)
                .ToList();
            foreach (var filePath in fileList)
            {
                var fileDestination = _archiveFileSystem.Path.Combine(destinationPath,
                    _archiveFileSystem.Path.GetFileName(filePath) ?? "");
                _archiveFileSystem.File.Copy(filePath, fileDestination, true);
            }
        }

        [Log]
        private void Cleanup(IEnumerable<string> retentionPaths, int copiesToRetain)
        {
            foreach (var retentionPath in retentionPaths)
            {
                Cleanup(retentionPath, copiesToRetain);
            }
        }

        [Log(Args = true)]
        protected virtual void Cleanup(string retentionPath, int copiesToRetain)
        {
            if (!_archiveFileSystem.Directory.Exists(retentionPath))
            {
                _logManager.WriteDebug("retentionPath does not exist, skipping");
                return;
            }
            var directories = _archiveFileSystem.Directory.GetDirectories(retentionPath);
            // At or under the limit there is nothing to delete.
            if (copiesToRetain >= directories.Length)
            {
                _logManager.WriteDebug($"copiesToRetain >= directories.Length ({directories.Length}), skipping");
                return;
            }
            // Oldest first by creation time, taking only the surplus: 5 folders with 2 to keep
            // gives 5 - 2 = 3 deletions, leaving the 2 newest.
            var pathsToDelete = directories
                .Select(x => _archiveFileSystem.Directory.GetInfo(x))
                .OrderBy(x => x.CreationTimeUtc)
                .Take(directories.Length - copiesToRetain)
                .ToList();
            foreach (var pathToDelete in pathsToDelete)
            {
                _logManager.WriteDebug($"deleting {pathToDelete.FullName}");
                _archiveFileSystem.Directory.Delete(pathToDelete.FullName, true);
            }
            // Removes the Retention folder itself once no dated subfolders are left in it.
            if (_archiveFileSystem.Directory.GetDirectories(retentionPath).Length == 0)
            {
                _logManager.WriteDebug("retentionPath is empty, deleting");
                _archiveFileSystem.Directory.Delete(retentionPath, true);
            }
        }
    }
}
