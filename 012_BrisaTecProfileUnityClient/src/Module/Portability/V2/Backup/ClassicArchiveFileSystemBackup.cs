/*
 * Writes one 7z file per folder archive into staging. For each folder it collects recursive
 * matches of the search patterns, removes excluded paths and everything below them, sorts the rest
 * and compresses them to the folder's StagingFile. Every match passes through
 * SafeEnumerateFilesAndFolders, which drops entries that are neither readable files nor
 * directories. A missing source folder yields no file, while a folder with no surviving entries
 * still gets a compress call with one empty entry.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Framework.Compression;
    using Framework.Logging;
    using Framework.Sys.Io;

    internal class ClassicArchiveFileSystemBackup : IClassicArchiveFileSystemBackup {
        readonly ICompressionManager _compressionManager;
        readonly ILogManager _logManager;
        readonly IFilesystemSearch _safeFilesystemSearch;

        public ClassicArchiveFileSystemBackup(ILogManager logManager, ICompressionManager compressionManager, IFilesystemSearch safeFilesystemSearch) {
            _logManager = logManager;
            _compressionManager = compressionManager;
            _safeFilesystemSearch = safeFilesystemSearch;
        }

        [Log]
        public virtual void Create(ClassicArchive classicArchive) { Write(classicArchive, forceGatherFileList: false); }

        [Log]
        public virtual void Write(ClassicArchive classicArchive, bool forceGatherFileList) {
            if ( ! Directory.Exists(classicArchive.StagingPath))
                Directory.CreateDirectory(classicArchive.StagingPath);

            foreach ( var folderArchive in classicArchive.FolderArchives ) {
                _logManager.WriteDebug("FolderName     =" + folderArchive.FolderName);
                _logManager.WriteDebug("FolderPath     =" + folderArchive.FolderPath);
                _logManager.WriteDebug("IsMerge        =" + folderArchive.IsMerge);
                _logManager.WriteDebug("StagingFile    =" + folderArchive.StagingFile);

                _logManager.WriteDebug("SearchPattern  =");
                foreach ( var pattern in folderArchive.SearchPattern )
                    _logManager.WriteDebug("   " + pattern);

                _logManager.WriteDebug("ExcludePattern =");
                foreach ( var pattern in folderArchive.ExcludePattern )
                    _logManager.WriteDebug("   " + pattern);

                // A missing source folder is skipped entirely, so its folder archive gets no
                // StagingFile from this call.
                if ( ! Directory.Exists(folderArchive.FolderPath)) {
                    _logManager.WriteDebug("nothing to compress, skipping");
                    continue;
                }

                var excludeList = new List<string>();
                // Excludes use the same folder and the same recursive search as the includes, so
                // both lists hold comparable full paths.
                if ( folderArchive.ExcludePattern.Count > 0 )
                    foreach ( var pattern in folderArchive.ExcludePattern )
                        excludeList.AddRange(SafeEnumerateFilesAndFolders(folderArchive.FolderPath, pattern, SearchOption.AllDirectories));

                var compressList = new List<string>();
                foreach ( var pattern in folderArchive.SearchPattern )
                    compressList.AddRange(SafeEnumerateFilesAndFolders(folderArchive.FolderPath, pattern, SearchOption.AllDirectories));

                // Except drops exact excluded paths and also collapses duplicates from overlapping
                // patterns, since it yields distinct elements.
                compressList = compressList.Except(excludeList).ToList();

                // Look for excludes and their subfolder/files after excluding
                var excludesAfterMatch = new List<string>();
                // A path is dropped when it lies below any excluded path, so everything below an
                // excluded folder goes too; the check is by path segment.
                foreach ( var compress in compressList ) {
                    foreach ( var exclude in excludeList ) {
                        // Example: excluding C:\Data\Cache drops C:\Data\Cache\a.tmp but keeps
                        // C:\Data\CacheOld\a.tmp, because the prefix tested is C:\Data\Cache\ with
                        // exactly one trailing separator.
                        if ( compress.StartsWith(exclude.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal) ) {
                            excludesAfterMatch.Add(compress);
                        }
                    }
                }

                compressList = compressList.Except(excludesAfterMatch).Distinct().ToList();

                // Sorting places a parent path before its children, since a string sorts ahead of
                // the longer strings it prefixes.
                compressList = compressList.OrderBy(x => x).ToList();

                if ( compressList.Count > 0 ) {
                    // Example: FolderPath C:\Data with first entry C:\Data\Sub\f.txt gives
                    // folderRoot Sub\f.txt, which contains a backslash, so C:\Data\Sub is inserted
                    // at the front unless already listed. Only the first entry is checked.
                    var firstEntry = compressList[0];
                    var folderRoot = firstEntry.Replace(folderArchive.FolderPath.EndsWith(@"\") ? folderArchive.FolderPath : folderArchive.FolderPath + @"\", "");

                    if ( folderRoot.Contains('\\') ) {
                        var roots = folderRoot.Split(new[] {'\\'});
                        var explicitFolderRoot = Path.Combine(folderArchive.FolderPath, roots[0]);
                        if ( ! compressList.Contains(explicitFolderRoot) )
                            compressList.Insert(0, explicitFolderRoot);
                    }
                }

                // Entries over 260 characters are logged and dropped after the folder-root insert,
                // so the inserted path faces the same limit.
                foreach ( var f in compressList.Where(x => x.Length > 260) )
                    _logManager.WriteDebug("removed file because of length: " + f);
                compressList = compressList.Where(x => x.Length <= 260).ToList();

                // An empty list becomes a single empty entry, so a staging file is still requested
                // for a folder with nothing left to pack.
                _compressionManager.CompressFiles(folderArchive.StagingFile, OutArchiveFormat.SevenZip, CompressionLevel.Normal, compressList.Count == 0 ? new[] {""} : compressList.ToArray());

                // For SpecialFoldersHack folders the source FolderPath is also saved as plain text
                // in StagingPathFile.
                if ( folderArchive.Folder == Client.Common.Model.FilesystemFolderType.SpecialFoldersHack ) {
                    File.WriteAllText(folderArchive.StagingPathFile, folderArchive.FolderPath);
                }

            }
        }

        /// <summary>
        /// Keeps matches that are existing directories or files that open for reading. Anything
        /// else, such as a vanished, locked or access-denied path, goes into exMatches and is
        /// removed, and Except also removes duplicate matches.
        /// </summary>
        internal IEnumerable<string> SafeEnumerateFilesAndFolders(string path, string searchPattern, SearchOption searchOpt) {
            var matches = _safeFilesystemSearch.GetFilesAndFolders(path, searchPattern, searchOpt);
            var exMatches = new List<string>();
            foreach ( var m in matches )
                try {
                    // The handle is opened and disposed at once, only to test readability, and
                    // leaving the using block through continue still closes it.
                    if ( File.Exists(m) )
                        using ( File.Open(m, FileMode.Open, FileAccess.Read) )
                            continue;

                    if ( Directory.Exists(m) )
                        continue;
                    exMatches.Add(m);
                } catch ( Exception ) {
                    exMatches.Add(m);
                }
            return matches.Except(exMatches);
        }
    }
}
