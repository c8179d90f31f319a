using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup
{
    /// <summary>
    /// Saves the folder archives of a group: the files of each folder that match its include
    /// patterns and none of its exclude patterns go into the archive file. An archive whose
    /// files hash the same as in the last manifest is not rewritten (unless forced).
    /// </summary>
    internal class ArchiveFolderBackup : IArchiveFolderBackup
    {
        private readonly ILogManager _logManager;
        private readonly ILouCompressionManager _louCompressionManager;
        private readonly IHashManager _hashManager;
        private readonly IPortabilitySettings _settingsManager;
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;

        public ArchiveFolderBackup(ILogManager logManager, ILouCompressionManager louCompressionManager, IHashManager hashManager,
            IPortabilitySettings settingsManager, ICloudFileSystemReadWrite archiveFileSystem)
        {
            _logManager = logManager;
            _louCompressionManager = louCompressionManager;
            _hashManager = hashManager;
            _settingsManager = settingsManager;
            _archiveFileSystem = archiveFileSystem;
        }

        /// <summary>
        /// archiveArchiveManifest is the last saved manifest and may be null, in which case every
        /// archive is written; newArchiveManifest collects the hashes of this save.
        /// </summary>
        public void Create(ArchiveGroup archiveGroup, ArchiveManifest archiveArchiveManifest, ArchiveManifest newArchiveManifest)
        {
            foreach (var folderArchive in archiveGroup.FolderArchives)
            {
                Create(folderArchive, archiveArchiveManifest, newArchiveManifest);
            }
        }

        private void Create(FolderArchive folderArchive, ArchiveManifest archiveArchiveManifest, ArchiveManifest newArchiveManifest)
        {
            // A missing folder gives an empty list, not an error. The files are sorted so the
            // combined hash does not depend on enumeration order.
            var files = Directory.Exists(folderArchive.FolderPath)
                ? Directory.GetFiles(folderArchive.FolderPath, "*", SearchOption.AllDirectories)
                    .Where(x => Matches(folderArchive.IncludePatterns, Relative(folderArchive.FolderPath, x))
                             && !Matches(folderArchive.ExcludePatterns, Relative(folderArchive.FolderPath, x)))
                    .OrderBy(x => x)
                    .ToList()
                : new List<string>();
            _logManager.WriteDebug($"{folderArchive.FolderPath}: {files.Count} files for {folderArchive.File}");

            // With the setting off, an empty folder still yields an archive and a manifest entry.
            if (files.Count == 0 && _settingsManager.PortabilitySkipFileArchiveCreationIfEmpty)
            {
                _logManager.WriteInfo("no files, skipping " + folderArchive.File);
                return;
            }

            // The hash covers each relative path with its content hash, as in
            // "a.txt:H1|sub\b.txt:H2", so a rename or removal changes it just as an edit does.
            var hash = _hashManager.HashString(string.Join("|", files.Select(x => Relative(folderArchive.FolderPath, x) + ":" + _hashManager.HashFile(x))));
            // The archive is rewritten when the hash differs or is absent from the manifest, when
            // the archive file is missing, or when the rule or setting forces a save.
            var unchanged = archiveArchiveManifest?[folderArchive.Path, folderArchive.FileName] == hash
                            && _archiveFileSystem.File.Exists(folderArchive.File)
                            && !folderArchive.ForceSave && !_settingsManager.PortabilityForceBackup;

            if (!unchanged)
            {
                _archiveFileSystem.Directory.CreateDirectory(folderArchive.Path);
                using (var stream = _archiveFileSystem.File.CreateWriteFileStream(folderArchive.File))
                {
                    _louCompressionManager.Compress(folderArchive.FolderPath, files, stream, _settingsManager.PortabilityCopyBufferSize,
                        _settingsManager.PortabilityBlockSize, folderArchive.ArchiveFormat, folderArchive.CompressionLevel);
                }
                _logManager.WriteInfo("saved " + folderArchive.File);
            }
            else
            {
                _logManager.WriteInfo("unchanged, not rewritten: " + folderArchive.File);
            }

            // The entry is recorded even when the archive is not rewritten, so the new manifest
            // lists every saved archive. First throws unless the indexer left an entry with this
            // Path and FileName.
            newArchiveManifest[folderArchive.Path, folderArchive.FileName] = hash;
            newArchiveManifest.Data.First(x => x.Path == folderArchive.Path && x.FileName == folderArchive.FileName).Changed = !unchanged;
        }

        private static string Relative(string folder, string file)
        {
            // Example: folder "C:\Data\" and file "C:\Data\sub\a.txt" give "sub\a.txt". The file
            // must lie under the folder.
            return file.Substring(folder.TrimEnd('\\', '/').Length).TrimStart('\\', '/');
        }

        // Patterns are relative paths with * and ? wildcards; "*" alone takes everything.
        private static bool Matches(IEnumerable<string> patterns, string relativePath)
        {
            var path = relativePath.Replace('/', '\\');
            return patterns.Any(p =>
            {
                // A null pattern counts as empty, and a leading '\' is dropped, so "\logs" and
                // "logs" match alike.
                var pattern = (p ?? "").Replace('/', '\\').TrimStart('\\');
                // "*" also crosses '\': "*.txt" becomes "^.*\.txt$" and matches "sub\a.txt" as
                // well as "a.txt".
                var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                // The second test applies only to non-empty patterns without '*': such a pattern
                // also names a folder, so "AppData\Roaming" matches "AppData\Roaming\x.ini".
                return Regex.IsMatch(path, regex, RegexOptions.IgnoreCase)
                       || Regex.IsMatch(path, "^" + Regex.Escape(pattern.TrimEnd('*', '\\')) + @"(\\|$)", RegexOptions.IgnoreCase) && pattern.Length > 0 && !pattern.Contains("*") ;
            });
        }
    }
}
