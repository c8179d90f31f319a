/*
 * Turns a portability setting's filesystem rules into FolderArchive descriptions, one per folder
 * type, each with include, exclude and delete patterns and an archive file under the setting's
 * save path. PatternFactory normalises the raw rule text, and the Patterns are grouped by folder
 * type into archives. For backups with subdirectory isolation, each archive is split into a
 * top-level archive for the parent directory plus one archive per existing subdirectory. Each
 * split archive is named with an extra file-name segment. Restores use the unsplit archives and,
 * with isolation on, also search the archive store for split files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.Sys.Io.Cloud.Win;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
    internal class FolderArchiveTranslator : IFolderArchiveTranslator
    {
        /// <summary>
        /// The wildcard alone stands for the whole base folder. Any pattern that only contains it
        /// is treated as a glob rather than a literal path.
        /// </summary>
        private const string WildCard = "*";
        private readonly IArchiveCompressionInfoTranslator _archiveCompressionInfoTranslator;
        /// <summary>
        /// Archive-side file system: it builds archive paths and searches for split archives during
        /// restore.
        /// </summary>
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;
        private readonly IFolderPathTranslator _folderPathTranslator;
        /// <summary>
        /// Local file system: it inspects the live folders being backed up.
        /// </summary>
        private readonly IWinFileSystem _localFileSystem;

        public FolderArchiveTranslator(IFolderPathTranslator folderPathTranslator,
            IArchiveCompressionInfoTranslator archiveCompressionInfoTranslator, IWinFileSystem localFileSystem,
            ICloudFileSystemReadWrite archiveFileSystem)
        {
            _folderPathTranslator = folderPathTranslator;
            _archiveCompressionInfoTranslator = archiveCompressionInfoTranslator;
            _localFileSystem = localFileSystem;
            _archiveFileSystem = archiveFileSystem;
        }

        public IEnumerable<FolderArchive> Translate(PortabilitySetting portabilitySetting,
            BrisaTec.ProfileUnity.Client.Common.Model.Configuration configuration, bool translateForBackup)
        {
            List<FolderArchive> folderArchives;

            // Backups split archives only when isolation is on. Restores always start from the
            // unsplit archive list.
            if (translateForBackup)
            {
                if (portabilitySetting.IsolateSubdirectories)
                    folderArchives = TranslateForIsolateSubfolderTrue(portabilitySetting, configuration).ToList();
                else
                    folderArchives = TranslateForIsolateSubfolderFalse(portabilitySetting, configuration).ToList();
            }
            else
            {
                //blend backups to make restores easier, but if portabilysetting uses isolate, we still have to do specific 
                //restores bc the property applies to children as well as the parent archive.
                folderArchives = TranslateForIsolateSubfolderFalse(portabilitySetting, configuration).ToList();
                // The result keeps every base archive and appends a clone for each split archive
                // found on the archive store.
                if (portabilitySetting.IsolateSubdirectories)
                {
                    var f = new List<FolderArchive>(folderArchives);

                    foreach (var fa in folderArchives)
                    {
                        var searchPatterns = new List<string>();

                        // Example: a base file u.AppData.7z yields the patterns u.AppData.*.7z and
                        // u.AppData.*.lou. Split archives in either format are found, whatever
                        // format the current configuration produces.
                        if (fa.File.EndsWith(".7z"))
                        {
                            searchPatterns.Add(fa.File.Substring(0, fa.File.Length - 3) + ".*.7z");
                            searchPatterns.Add(fa.File.Substring(0, fa.File.Length - 3) + ".*.lou");
                        }
                        else if (fa.File.EndsWith(".lou"))
                        {
                            searchPatterns.Add(fa.File.Substring(0, fa.File.Length - 4) + ".*.7z");
                            searchPatterns.Add(fa.File.Substring(0, fa.File.Length - 4) + ".*.lou");
                        }
                        else
                            throw new Exception("unexpected file extention for file " + fa.File);

                        foreach (var searchPattern in searchPatterns)
                        {
                            // The pattern is separated so that its directory is listed and its
                            // file part becomes the search filter. If the directory does not
                            // exist, that pattern adds no archives.
                            var searchPatternDirectory = _archiveFileSystem.Path.GetDirectoryName(searchPattern) ?? "";
                            var searchPatternFile = _archiveFileSystem.Path.GetFileName(searchPattern) ?? "";

                            if (_archiveFileSystem.Directory.Exists(searchPatternDirectory))
                            {
                                var searchFiles = _archiveFileSystem.Directory.GetFiles(searchPatternDirectory,
                                    searchPatternFile, SearchOption.TopDirectoryOnly);

                                foreach (var searchFile in searchFiles)
                                {
                                    // Each match gets a deep copy of the base archive with its
                                    // file switched to the found path. The copy therefore keeps
                                    // the base archive's full patterns, folder and settings.
                                    var tmpFa = ObjectDeepCloner.Clone(fa);
                                    tmpFa.ChangeFile(searchFile);
                                    f.Add(tmpFa);
                                }
                            }
                        }
                    }

                    return f;
                }
            }

            return folderArchives;
        }

        private IEnumerable<FolderArchive> TranslateForIsolateSubfolderFalse(PortabilitySetting portabilitySetting,
            BrisaTec.ProfileUnity.Client.Common.Model.Configuration configuration, bool includePossibleFilePatterns = true)
        {
            // Compression level, format and file extension come from the configuration once and
            // are shared by every archive built here.
            _archiveCompressionInfoTranslator.Translate(configuration, out var compressionLevel, out var archiveFormat,
                out var fileExtention);

            var folderArchives = new List<FolderArchive>();
            var patterns = new List<Pattern>();
            var patternFactory = new PatternFactory(_folderPathTranslator);

            // A single rule can expand into one or two patterns; see CleanupPattern.
            foreach (var rule in portabilitySetting.PortabilityRuleset.FilesystemRules)
            {
                patterns.AddRange(patternFactory.Build(rule.Operation, rule.Folder, rule.Path,
                    includePossibleFilePatterns));
            }

            // Grouping by folder type gives exactly one candidate archive per folder type that
            // appears in the rules.
            foreach (var patternGroup in patterns.GroupBy(x => x.FolderType)
                .ToDictionary(x => x.Key, x => x.ToList()))
            {
                var parsedPatterns = patternGroup.Value;
                // Passing null for the name set and folder name leaves the file name without a
                // subfolder segment. AllDirectories makes the archive cover the whole tree.
                var folderArchive = BuildFolderArchive(portabilitySetting, null, null, parsedPatterns, fileExtention,
                    compressionLevel, archiveFormat, SearchOption.AllDirectories);

                // A group with no Save or Read patterns produces no archive.
                if (folderArchive != null)
                    folderArchives.Add(folderArchive);
            }

            return folderArchives;
        }

        private IEnumerable<FolderArchive> TranslateForIsolateSubfolderTrue(PortabilitySetting portabilitySetting,
            BrisaTec.ProfileUnity.Client.Common.Model.Configuration configuration)
        {
            // Isolation starts from the unsplit archives and replaces each one with its split set.
            var normalBackups = TranslateForIsolateSubfolderFalse(portabilitySetting, configuration).ToList();
            var folderArchives = new List<FolderArchive>();

            foreach (var folderArchive in normalBackups)
                folderArchives.AddRange(TranslateRegularArchiveIntoIsolateSubkeyArchive(folderArchive));

            return folderArchives;
        }

        /// <summary>
        /// Splits one archive into per-directory archives. Each parent directory from the include
        /// patterns gets a top-level-only archive, and each of its immediate subdirectories gets a
        /// full-tree archive. One name set is shared across the whole call so that split file names
        /// are unique within it.
        /// </summary>
        private IEnumerable<FolderArchive> TranslateRegularArchiveIntoIsolateSubkeyArchive(FolderArchive folderArchive)
        {
            var folderArchives = new List<FolderArchive>();
            var uniqueFolderNames = new HashSet<string>();
            // Everything is compared in lower case. The base path and the listed directories are
            // normalised the same way so that the later Replace and StartsWith checks match.
            var absoluteBasePath = folderArchive.FolderPath.ToLowerInvariant();

            // Parent directories are the base folder for a lone wildcard, the directory part of a
            // glob, or the literal path. All of them sit under the base path, and only existing
            // directories are kept.
            var parentDirectories = GetPathsForPattern(absoluteBasePath, folderArchive.IncludePatterns, true, false)
                .ToList();
            var processedDirectories = new List<string>();

            //process each directory separately, bc we need to each get its own subdirectory for the isolaasubkeys
            foreach (var parentDirectory in parentDirectories)
            {
                if (_localFileSystem.Directory.Exists(parentDirectory))
                {
                    List<string> directories;

                    // An unreadable directory is treated as having no subdirectories. Its
                    // top-level archive is still built.
                    try
                    {
                        directories = _localFileSystem.Directory.GetDirectories(parentDirectory)
                            .Select(x => x.ToLowerInvariant())
                            .ToList();
                    }
                    catch
                    {
                        directories = new List<string>();
                    }

                    // A path match removes an excluded directory and anything beneath it.
                    foreach (var absoluteExcludePath in GetPathsForPattern(absoluteBasePath, folderArchive.ExcludePatterns, false, true))
                    {
                        // The trailing backslash is trimmed so that "x" and "x\\" exclude alike.
                        // The prefix test adds a backslash, so excluding "app" removes "app\\sub"
                        // but not "apple".
                        var excludePath = absoluteExcludePath.TrimEnd('\\');
                        directories.RemoveAll(x => x == excludePath || x.StartsWith(excludePath + "\\", StringComparison.Ordinal));
                    }


                    //if its a wildcard, need an archive for parent directory items and each subdirectory item
                    var parentDirectoryRelativePath = parentDirectory.Replace(absoluteBasePath, "").TrimStart('\\');

                    // A directory can be a parent for one include pattern and a subdirectory for
                    // another. processedDirectories makes sure it gets only one archive, whichever
                    // role reaches it first.
                    if (!processedDirectories.Contains(parentDirectory))
                    {
                        folderArchives.Add(BuildNewFolderArchive(folderArchive, parentDirectoryRelativePath,
                            parentDirectoryRelativePath, uniqueFolderNames, SearchOption.TopDirectoryOnly));

                        processedDirectories.Add(parentDirectory);
                    }

                    // Each remaining subdirectory gets its own full-tree archive. Its patterns are
                    // rebased from the parent's relative path onto the subdirectory's path.
                    foreach (var directory in directories)
                    {
                        if (!processedDirectories.Contains(directory))
                        {
                            var subfolderRelativePath = directory.Replace(absoluteBasePath, "").TrimStart('\\');
                            folderArchives.Add(BuildNewFolderArchive(folderArchive, parentDirectoryRelativePath,
                                subfolderRelativePath, uniqueFolderNames, SearchOption.AllDirectories));

                            processedDirectories.Add(directory);
                        }
                    }
                }
            }

            // When no directory qualified, the unsplit archive is returned as is, still using
            // AllDirectories.
            if (folderArchives.Count == 0)
            {
                //0 folders at least need one archive for problem files
                folderArchives.Add(folderArchive);
            }

            return folderArchives;
        }

        /// <summary>
        /// Resolves patterns to existing directories under the base path. includeParentDirectories
        /// adds a glob's directory part, and includeChildDirectories adds directories matching the
        /// glob itself. Results are lowercased and de-duplicated.
        /// </summary>
        private IEnumerable<string> GetPathsForPattern(string baseAbsolutePath, IEnumerable<string> pattern,
            bool includeParentDirectories, bool includeChildDirectories)
        {
            var paths = new List<string>();

            foreach (var p in pattern.Distinct())
            {
                if (p == WildCard)
                {
                    var dir = baseAbsolutePath;

                    if (_localFileSystem.Directory.Exists(dir))
                        paths.Add(dir);
                }
                else if (p.Contains(WildCard))
                {
                    if (includeChildDirectories)
                    {
                        try
                        {
                            // Any exception from this search is swallowed, leaving the pattern
                            // with no child paths.
                            var dirs = _localFileSystem.Directory.GetDirectories(baseAbsolutePath, p);

                            foreach (var dir in dirs)
                                if (_localFileSystem.Directory.Exists(dir))
                                    paths.Add(dir);
                        }
                        catch
                        {
                            //ignored
                        }
                    }

                    if (includeParentDirectories)
                    {
                        // Example: "roaming\\tool\\*" gives "roaming\\tool" under the base path.
                        // "*.txt" has an empty directory part, so it gives the base path itself.
                        var pDir = _localFileSystem.Path.GetDirectoryName(p) ?? "";
                        var dir = _localFileSystem.Path.Combine(baseAbsolutePath, pDir);

                        if (_localFileSystem.Directory.Exists(dir))
                            paths.Add(dir);
                    }
                }
                else
                {
                    // A literal pattern counts only if it names an existing directory. A literal
                    // file name adds nothing.
                    var dir = _localFileSystem.Path.Combine(baseAbsolutePath, p);

                    if (_localFileSystem.Directory.Exists(dir))
                        paths.Add(dir);
                }
            }

            // Lowercasing happens after the existence checks and before de-duplication, so paths
            // that differ only in case collapse into one entry.
            paths = paths.Select(x => x.ToLowerInvariant()).Distinct().ToList();

            return paths;
        }

        /// <summary>
        /// Copies the source archive's folder, save path, compression and flags. It replaces the
        /// patterns, file name, file path and search option.
        /// </summary>
        private FolderArchive BuildNewFolderArchive(FolderArchive folderArchive, string baseRelativePath,
            string subfolderRelativePath, HashSet<string> uniqueFolderNames, SearchOption searchOption)
        {
            var newIncludePatterns = TranslatePatternToSubfolderPattern(
                folderArchive.IncludePatterns.ToList(),
                baseRelativePath,
                subfolderRelativePath);

            var newExcludePatterns = TranslatePatternToSubfolderPattern(
                folderArchive.ExcludePatterns.ToList(),
                baseRelativePath,
                subfolderRelativePath);

            var newDeletePatterns = TranslatePatternToSubfolderPattern(
                folderArchive.DeletePatterns.ToList(),
                baseRelativePath,
                subfolderRelativePath);

            // Only the last path segment names the split. Example: "roaming\\x" gives "x", and a
            // later "local\\x" in the same call gives "x1".
            var newSubFolderName =
                EnsureUniqueSubFolderName(_localFileSystem.Path.GetFileName(subfolderRelativePath), uniqueFolderNames);

            // A parent whose relative path is empty has an empty segment. ConstructNewFileName
            // then keeps the original file name for that top-level archive.
            var newFileName = ConstructNewFileName(folderArchive.FileName, newSubFolderName);
            var newFilePath = _archiveFileSystem.Path.Combine(folderArchive.Path, newFileName);

            var newFolderArchive = new FolderArchive(
                folderArchive.Folder,
                folderArchive.FolderName,
                folderArchive.FolderPath,
                newIncludePatterns,
                newExcludePatterns,
                newDeletePatterns,
                folderArchive.Path,
                newFilePath,
                newFileName,
                folderArchive.CompressionLevel,
                folderArchive.ArchiveFormat,
                folderArchive.UseVss,
                folderArchive.ForceSave,
                folderArchive.ForceRestore,
                searchOption);

            return newFolderArchive;
        }

        /// <summary>
        /// Rebases patterns onto a subfolder. Example with base "roaming" and subfolder
        /// "roaming\\tool": "roaming\\*" becomes "roaming\\tool\\*". A pattern already under the
        /// subfolder is kept. With base "" and subfolder "tool", "*" becomes "tool\\*". All
        /// patterns come out lowercased.
        /// </summary>
        private static IList<string> TranslatePatternToSubfolderPattern(IEnumerable<string> patterns,
            string baseRelativePath, string subfolderRelativePath)
        {
            var newPatterns = new List<string>();

            //base = base path configured in included/excluded/deleted 
            //subfolder = the subfolder the current template is located in.
            //split into 3 cases - because either old or new path may be empty

            foreach (var p in patterns.Select(x => x.ToLowerInvariant()))
            {
                string newPattern = null;

                if (baseRelativePath != "" && p != "" && p.StartsWith(baseRelativePath))
                    //replace
                    newPattern = subfolderRelativePath + p.Substring(baseRelativePath.Length);
                else if (subfolderRelativePath != "" && p != "" && p.StartsWith(subfolderRelativePath))
                    //do nothing
                    newPattern = p;
                else
                    newPattern = (subfolderRelativePath.TrimEnd('\\') + "\\" + p.TrimStart('\\')).TrimStart('\\');

                newPatterns.Add(newPattern);
            }


            return newPatterns;
        }

        /// <summary>
        /// Appends 1, 2 and so on until the name is unused, then records it. With a null set the
        /// name is returned unchanged and nothing is recorded.
        /// </summary>
        private static string EnsureUniqueSubFolderName(string subFolder, HashSet<string> uniqueFolderNames)
        {
            var newSubFolderName = subFolder;

            if (uniqueFolderNames != null)
            {
                if (uniqueFolderNames.Contains(newSubFolderName))
                {
                    var count = 1;
                    newSubFolderName = subFolder + count;
                    while (uniqueFolderNames.Contains(newSubFolderName))
                    {
                        count++;
                        newSubFolderName = subFolder + count;
                    }
                }

                uniqueFolderNames.Add(newSubFolderName);
            }


            return newSubFolderName;
        }

        /// <summary>
        /// Inserts the subfolder before the extension. Example: "u.AppData.7z" with "tool" gives
        /// "u.AppData.tool.7z". This matches the ".*.7z" search used on restore.
        /// </summary>
        private static string ConstructNewFileName(string oldFileName, string subFolder)
        {
            if (string.IsNullOrEmpty(subFolder)) return oldFileName;

            if (oldFileName.EndsWith(".7z"))
                return oldFileName.Replace(".7z", "") + "." + subFolder + ".7z";

            if (oldFileName.EndsWith(".lou"))
                return oldFileName.Replace(".lou", "") + "." + subFolder + ".lou";

            throw (new Exception("unexpected file type for file " + oldFileName));
        }

        /// <summary>
        /// The group's folder type, name and path are taken from its first pattern. A non-empty
        /// folderName adds a segment to the file name, made unique through the optional name set in
        /// the same way as EnsureUniqueSubFolderName.
        /// </summary>
        private FolderArchive BuildFolderArchive(PortabilitySetting portabilitySetting,
            HashSet<string> uniqueFolderNames, string folderName, List<Pattern> patterns, string fileExtention,
            CompressionLevel compressionLevel, ArchiveFormat archiveFormat, SearchOption searchOption)
        {
            var newFolderName = folderName;

            //make sure folder name is unique if specified
            if (uniqueFolderNames != null)
            {
                if (uniqueFolderNames.Contains(newFolderName))
                {
                    var count = 1;
                    newFolderName = folderName + count;
                    while (uniqueFolderNames.Contains(newFolderName))
                    {
                        count++;
                        newFolderName = folderName + count;
                    }
                }

                uniqueFolderNames.Add(newFolderName);
            }

            var folderPattern = patterns.First();

            // Save and Read patterns both decide what is archived. Only Save patterns become
            // delete patterns, and Exclude patterns become exclusions.
            var includePatterns =
                patterns.Where(x => x.Operation == RuleOperationType.Save || x.Operation == RuleOperationType.Read)
                    .Select(x => x.RelativePattern)
                    .Distinct()
                    .ToList();

            var excludePatterns =
                patterns.Where(x => x.Operation == RuleOperationType.Exclude).Select(x => x.RelativePattern).Distinct()
                    .ToList();

            var deletePatterns = patterns.Where(x => x.Operation == RuleOperationType.Save)
                .Select(x => x.RelativePattern).Distinct().ToList();

            if (includePatterns.Count == 0)
                //bc we're rebuilding the filename for this later, no need to create a filename with bad characters
                return null;

            var folderTypePath = (portabilitySetting.SavePath ?? "").ToLowerInvariant();
            string fileFullNamePath;

            // Callers in this class pass a null folder name, so this branch produces the plain
            // name.
            if (string.IsNullOrEmpty(newFolderName))
                fileFullNamePath = _archiveFileSystem.Path.Combine(folderTypePath,
                    portabilitySetting.Uid + "." + folderPattern.FolderName + fileExtention);
            else
                fileFullNamePath = _archiveFileSystem.Path.Combine(folderTypePath,
                    portabilitySetting.Uid + "." + folderPattern.FolderName + "." + newFolderName + fileExtention);

            var newFileName = _archiveFileSystem.Path.GetFileName(fileFullNamePath);

            var folderArchive = new FolderArchive(
                folderPattern.FolderType,
                folderPattern.FolderName,
                folderPattern.FolderPath,
                includePatterns,
                excludePatterns,
                deletePatterns,
                folderTypePath,
                fileFullNamePath,
                newFileName,
                compressionLevel,
                archiveFormat,
                portabilitySetting.UseVss,
                portabilitySetting.ForceSave,
                portabilitySetting.ForceRestore,
                searchOption);

            return folderArchive;
        }

        /// <summary>
        /// One normalised rule entry: an operation, a folder type, the folder's name and absolute
        /// path, and a pattern relative to that path.
        /// </summary>
        private class Pattern
        {
            public Pattern(RuleOperationType operation, FilesystemFolderType folderType, string fullPattern,
                IFolderPathTranslator folderPathTranslator)
            {
                Initialize(operation, folderType, fullPattern, folderPathTranslator);
            }

            public RuleOperationType Operation { get; private set; }
            public FilesystemFolderType FolderType { get; private set; }
            public string FolderName { get; private set; }
            public string FolderPath { get; private set; }
            public string RelativePattern { get; private set; }

            private void Initialize(RuleOperationType operation, FilesystemFolderType folderType, string fullPattern,
                IFolderPathTranslator folderPathTranslator)
            {
                fullPattern = fullPattern ?? "";

                Operation = operation;
                FolderType = folderType;
                FolderName = folderPathTranslator.ToName(folderType);
                // Custom rules carry their own folder. Example: "d:\\data|*.txt" gives path
                // "d:\\data" and pattern "*.txt". Text without '|' is all path with pattern "*".
                // Other folder types take their path from the translator and use the whole text as
                // the relative pattern.
                FolderPath = folderType == FilesystemFolderType.Custom
                    ? (fullPattern.Contains("|")
                        ? fullPattern.Split('|')[0]
                        : fullPattern
                    )
                    : folderPathTranslator.ToPath(folderType);

                RelativePattern = folderType == FilesystemFolderType.Custom
                    ? (fullPattern.Contains("|")
                        ? fullPattern.Split('|')[1]
                        : WildCard
                    )
                    : fullPattern;
            }
        }

        private class PatternFactory
        {
            private readonly IFolderPathTranslator _folderPathTranslator;

            public PatternFactory(IFolderPathTranslator folderPathTranslator)
            {
                _folderPathTranslator = folderPathTranslator;
            }

            public IEnumerable<Pattern> Build(RuleOperationType operation, FilesystemFolderType folderType,
                string initialPattern, bool includePossibleFilePatterns = true)
            {
                return CleanupPattern(folderType, initialPattern, includePossibleFilePatterns)
                    .Select(x => new Pattern(operation, folderType, x, _folderPathTranslator))
                    .ToList();
            }

            /// <summary>
            /// Normalises raw rule text into one or more patterns. Custom "d:\\data" or "d:\\data|"
            /// becomes "d:\\data|*". Empty text becomes "*", and "foo\\" becomes "foo\\*". Text
            /// that already contains "*" is kept as is.
            /// </summary>
            private IEnumerable<string> CleanupPattern(FilesystemFolderType folderType, string initialPattern,
                bool includePossibleFilePatterns)
            {
                var newPatterns = new List<string>();
                var p = initialPattern ?? "";

                if (folderType == FilesystemFolderType.Custom)
                {
                    if (p.Contains('|') && string.IsNullOrEmpty(p.Split('|')[1].TrimEnd()))
                        return new List<string> {initialPattern + WildCard};

                    if (!p.Contains('|')) return new List<string> {initialPattern + "|" + WildCard};
                }

                if (string.IsNullOrEmpty(p))
                {
                    newPatterns.Add(WildCard);
                    return newPatterns;
                }


                //add wildcard if not in path
                if (!p.Contains(WildCard))
                {
                    //backwards compatibility - before we added * for last folder in all paths. now we support matching file name, verify the last folder is real. 
                    if (p.EndsWith("\\"))
                    {
                        p += WildCard;
                    }
                    else
                    {
                        // A literal without a trailing backslash may name a file or a folder.
                        // Example: "foo" yields "foo" (when file patterns are wanted) and
                        // "foo\\*".
                        if (includePossibleFilePatterns) newPatterns.Add(p);

                        p = p + "\\" + WildCard;
                    }
                }

                newPatterns.Add(p);

                return newPatterns;
            }
        }
    }
}
