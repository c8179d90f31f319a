/*
 * Turns one portability setting and its configuration into a ClassicArchive description: archive
 * and staging file paths, compression, per-folder file archives with include and exclude patterns,
 * and registry include, exclude and delete lists. Translate fills the archive in a fixed order,
 * and the first step sets the staging paths that every later step combines into its file paths.
 * The public helpers list the archive file names a setting may have on disk and repoint an archive
 * at an alternative file name. Static helpers map folder types to staging names, to live folder
 * paths read from environment variables or the current user's shell-folder registry values, and
 * map staging names back to types.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Model;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    /// <summary>
    /// Stateless apart from the injected services, so one instance can translate any number of
    /// settings; each call overwrites the sub-objects it builds on the target archive.
    /// </summary>
    internal class ClassicArchiveTranslator : IClassicArchiveTranslator
    {
        /// <summary>
        /// Appended to folder paths to form recursive search patterns, and used alone as the
        /// match-everything pattern when a rule has no usable path.
        /// </summary>
        internal const string WildCard = "*";
        /// <summary>
        /// Suffix of the folder ini file name in the staging directory, giving e.g.
        /// "u1-filesystem.ini" for setting uid "u1".
        /// </summary>
        internal const string FileSystemIni = "-filesystem.ini";

        /// <summary>
        /// Supplies the compression override that, when assigned, replaces the configuration's
        /// compression type.
        /// </summary>
        private readonly IPortabilitySettings _settingsManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Used only to detect network-drive and UNC folder paths when a setting restricts
        /// filesystem rules to local folders.
        /// </summary>
        private readonly IDirectoryManager _directoryManager;
        /// <summary>
        /// Provides the temp directory under which all staging paths are rooted.
        /// </summary>
        private readonly IComputerInfo _computerInfo;

        public ClassicArchiveTranslator(IPortabilitySettings settingsManager, ILogManager logManager, IDirectoryManager directoryManager, IComputerInfo computerInfo)
        {
            _settingsManager = settingsManager;
            _directoryManager = directoryManager;
            _logManager = logManager;
            _computerInfo = computerInfo;
        }

        /// <summary>
        /// Order matters: TranslateArchive must run first because the folder, ini and registry
        /// steps combine their file paths with the StagingPath it sets. Each step replaces, rather
        /// than merges into, the sub-objects of toClassicArchive.
        /// </summary>
        public virtual void Translate(PortabilitySetting fromPortabilitySetting, Configuration fromConfiguration, ClassicArchive toClassicArchive)
        {
            TranslateArchive(fromPortabilitySetting, fromConfiguration, toClassicArchive);
            TranslateFolderArchive(fromPortabilitySetting, toClassicArchive);
            TranslateFolderArchiveIni(fromPortabilitySetting, toClassicArchive);
            TranslateRegistryArchive(fromPortabilitySetting, toClassicArchive);
            TranslateRegistryArchiveIni(fromPortabilitySetting, toClassicArchive);
        }

        /// <summary>
        /// Returns the names the same archive would have under the other known extension, or an
        /// empty list when the name ends in neither. For "abc.7z.lzo" it returns ["abc.7z"]; for
        /// "abc.7z" it returns ["abc.7z.lzo"]; for "abc.zip" it returns []. The match is
        /// case-sensitive.
        /// </summary>
        public List<string> AlternativeFiles(string file)
        {
            var extentions = new List<string> { ".7z.lzo", ".7z" };
            // The two suffixes cannot both match one name, because a name ending in ".7z.lzo" ends
            // in ".lzo" and not ".7z", so the list order does not change the result.
            var extention = extentions.FirstOrDefault(file.EndsWith);
            if (extention == null)
            {
                return new List<string>();
            }
            // Removing the matched extension leaves only the alternatives, so the input name is
            // never returned.
            extentions.RemoveAll(x => x == extention);
            var fileMinusExtention = file.Substring(0, file.Length - extention.Length);
            return extentions.Select(extention1 => fileMinusExtention + extention1).ToList();
        }

        /// <summary>
        /// Collects, for every portability setting, the marker file plus both archive variants
        /// under its save path. Whole paths are lowercased before de-duplication, so settings that
        /// share a save path differing only in case contribute one "profileunity.lrts" entry.
        /// </summary>
        public List<string> PossibleFiles(Configuration configuration)
        {
            var possibleFiles = new List<string>();
            foreach (var portabilitySetting in configuration.PortabilitySettings)
            {
                possibleFiles.Add(Path.Combine(portabilitySetting.SavePath, "ProfileUnity.lrts"));
                possibleFiles.Add(Path.Combine(portabilitySetting.SavePath, portabilitySetting.Uid + ".7z"));
                possibleFiles.Add(Path.Combine(portabilitySetting.SavePath, portabilitySetting.Uid + ".7z.lzo"));
            }
            // Lowercasing also aligns these names with ClassicArchive.Path, which TranslateArchive
            // stores lowercased.
            possibleFiles = possibleFiles.Select(x => x.ToLowerInvariant()).Distinct().ToList();
            return possibleFiles;
        }

        /// <summary>
        /// Single-setting form of the list above; the three entries are distinct unless the uid
        /// itself makes two combined paths equal after lowercasing.
        /// </summary>
        public List<string> PossibleFiles(PortabilitySetting portabilitySetting)
        {
            return new List<string>
            {
                Path.Combine(portabilitySetting.SavePath, "ProfileUnity.lrts"),
                Path.Combine(portabilitySetting.SavePath, portabilitySetting.Uid + ".7z"),
                Path.Combine(portabilitySetting.SavePath, portabilitySetting.Uid + ".7z.lzo")
            }.Select(x => x.ToLowerInvariant()).Distinct().ToList();
        }

        /// <summary>
        /// Rewrites the file name, archive path, md5 path and restore marker path to match
        /// alternativeFile's extension, reusing the Uid and Path already on the archive, so
        /// Translate must have run first. Only names ending in ".7z.lzo" select the ".7z.lzo" form;
        /// every other name selects ".7z". The Compression property itself is left unchanged.
        /// </summary>
        public void ChangeFileData(ClassicArchive toClassicArchive, string alternativeFile)
        {
            var compression = alternativeFile.EndsWith(".7z.lzo") ? CompressionType.Lzo : CompressionType.None;
            toClassicArchive.FileName = toClassicArchive.Uid + (compression == CompressionType.Lzo ? ".7z.lzo" : ".7z");
            toClassicArchive.File = Path.Combine(toClassicArchive.Path, toClassicArchive.FileName);
            toClassicArchive.Md5File = Path.Combine(toClassicArchive.Path, toClassicArchive.FileName + ".md5");
            // The marker path is rebuilt from Uid alone, so it comes out the same whatever the
            // extension.
            toClassicArchive.RestoreMarkerFile = Path.Combine(toClassicArchive.Path, toClassicArchive.Uid + ".ini");
        }

        private void TranslateArchive(PortabilitySetting fromPortabilitySetting, Configuration fromConfiguration, ClassicArchive toClassicArchive)
        {
            // All staging directories sit under "<temp>\portability"; the later steps place the
            // folder archives, folder ini, registry export and registry ini in the "staging"
            // subfolder.
            toClassicArchive.StagingRootPath = Path.Combine(_computerInfo.EnvironmentTemp, "portability");
            toClassicArchive.StagingPath = Path.Combine(toClassicArchive.StagingRootPath, "staging");
            toClassicArchive.StagingLzoPath = Path.Combine(toClassicArchive.StagingRootPath, "staginglzo");

            toClassicArchive.Action = fromPortabilitySetting.Action;

            //default
            toClassicArchive.Compression = fromConfiguration.CompressionType;
            // Unassigned means no override. Any other value not matched by the switch also leaves
            // the configuration's compression in place.
            if (_settingsManager.PortabilityCompression != PortabilityCompression.Unassigned)
            {
                //test override
                switch (_settingsManager.PortabilityCompression)
                {
                    case PortabilityCompression.NoCompression:
                        toClassicArchive.Compression = CompressionType.None;
                        break;
                    case PortabilityCompression.Lzo:
                        toClassicArchive.Compression = CompressionType.Lzo;
                        break;
                    case PortabilityCompression.EncryptAes:
                        toClassicArchive.Compression = CompressionType.EncryptAes;
                        break;
                }
            }

            toClassicArchive.Uid = fromPortabilitySetting.Uid;
            // A null SavePath becomes an empty string, so the combined file paths fall back to
            // bare relative file names instead of Path.Combine throwing.
            toClassicArchive.Path = (fromPortabilitySetting.SavePath ?? "").ToLowerInvariant();
            // Only Lzo gets the ".7z.lzo" extension; None and EncryptAes both produce ".7z".
            toClassicArchive.FileName = fromPortabilitySetting.Uid + (toClassicArchive.Compression == CompressionType.Lzo ? ".7z.lzo" : ".7z");
            toClassicArchive.File = Path.Combine(toClassicArchive.Path, toClassicArchive.FileName);
            // The staging file is always named "<uid>.7z" in the staginglzo folder, whatever the
            // compression.
            toClassicArchive.StagingFile = Path.Combine(toClassicArchive.StagingLzoPath, toClassicArchive.Uid + ".7z");
            toClassicArchive.Md5File = Path.Combine(toClassicArchive.Path, toClassicArchive.FileName + ".md5");
            toClassicArchive.RestoreMarkerFile = Path.Combine(toClassicArchive.Path, fromPortabilitySetting.Uid + ".ini");
            toClassicArchive.ApplyRegistryRules = fromPortabilitySetting.ApplyRegistryRules;
            toClassicArchive.ApplyFileSystemRules = fromPortabilitySetting.ApplyFilesystemRules;
            toClassicArchive.SaveOnce = fromPortabilitySetting.SaveOnce;
            toClassicArchive.RestoreOnce = fromPortabilitySetting.RestoreOnce;
            toClassicArchive.ApplyFilesystemRulesToLocalOnly = fromPortabilitySetting.ApplyFilesystemRulesToLocalOnly;
        }

        /// <summary>
        /// Builds the folder ini's delete-pattern map from Copy rules only, so Merge rules add no
        /// delete entries. Each folder type gets the raw, untransformed rule paths, which may
        /// include a custom alias or a null.
        /// </summary>
        private void TranslateFolderArchiveIni(PortabilitySetting fromPortabilitySetting, ClassicArchive toClassicArchive)
        {
            toClassicArchive.FolderArchiveIni = new FolderArchiveIni();
            toClassicArchive.FolderArchiveIni.File = Path.Combine(toClassicArchive.StagingPath, fromPortabilitySetting.Uid + FileSystemIni);
            toClassicArchive.FolderArchiveIni.DeletePatterns = new Dictionary<FilesystemFolderType, List<string>>();
            // GroupBy yields each folder type once, which keeps the Dictionary.Add calls below
            // from hitting a duplicate key.
            var groupedRules = fromPortabilitySetting
                .PortabilityRuleset
                .FilesystemRules
                .Where(rule => rule.Operation == RuleOperationType.Copy)
                .GroupBy(rule => rule.Folder);
            foreach (var groupedRule in groupedRules)
            {
                var patterns = groupedRule.Select(rule => rule.Path).ToList();
                toClassicArchive.FolderArchiveIni.DeletePatterns.Add(groupedRule.Key, patterns);
            }
        }

        /// <summary>
        /// Appends one or two search patterns for a rule to patterns. For Custom folders only the
        /// part after the first '|' is the pattern, and anything after a second '|' is dropped.
        /// Examples: "logs\" gives "logs\*"; "*.tmp" is kept as is; "sub\dir" gives both "sub\dir"
        /// and "sub\dir\*"; null, empty, or a Custom path without '|' gives "*".
        /// </summary>
        private static void PathToSearchPattern(FilesystemRule rule, List<string> patterns)
        {
            var path = rule.Path ?? "";
            if (rule.Folder == FilesystemFolderType.Custom)
            {
                //remove alias
                if (path.Contains('|'))
                {
                    path = path.Split('|')[1];
                }
                else
                {
                    path = "";
                }
            }
            if (string.IsNullOrEmpty(path))
            {
                patterns.Add(WildCard);
                return;
            }

            // A path with no wildcard is taken as a file or folder name. Without a trailing
            // backslash it is matched both as itself and as a folder whose contents match
            // recursively.
            if (!path.Contains(WildCard))
            {
                if (path.EndsWith("\\"))
                {
                    path = path + WildCard;
                }
                else
                {
                    patterns.Add(path);
                    path = path + "\\" + WildCard;
                }
            }
            patterns.Add(path);
        }

        /// <summary>
        /// Creates one FolderArchive per folder type that has Merge or Copy rules, then attaches
        /// Exclude patterns to those archives. Exclude rules for a folder type with no archive,
        /// including one skipped as non-local, are dropped.
        /// </summary>
        private void TranslateFolderArchive(PortabilitySetting fromPortabilitySetting, ClassicArchive toClassicArchive)
        {
            toClassicArchive.FolderArchives = new List<FolderArchive>();
            var groupedRules = fromPortabilitySetting
                .PortabilityRuleset
                .FilesystemRules
                .Where(rule => rule.Operation == RuleOperationType.Merge || rule.Operation == RuleOperationType.Copy)
                .GroupBy(rule => rule.Folder);

            foreach (var groupedRule in groupedRules)
            {
                // The group's first rule alone decides IsMerge and FolderPath. Every Custom rule
                // falls into one group, so all of them share the first Custom rule's folder path.
                var firstRule = groupedRule.First();
                var path = firstRule.Path ?? "";
                var folderArchive = new FolderArchive
                {
                    Folder = firstRule.Folder,
                    FolderName = ToName(firstRule.Folder),
                    IsMerge = firstRule.Operation == RuleOperationType.Merge,
                    FolderPath = firstRule.Folder == FilesystemFolderType.Custom ? path.Contains("|") ? path.Split('|')[0] : path : ToPath(firstRule.Folder),
                    StagingFile = Path.Combine(toClassicArchive.StagingPath, ToName(firstRule.Folder) + ".7z"),
                    StagingPathFile = Path.Combine(toClassicArchive.StagingPath, ToName(firstRule.Folder) + ".7z.path"),
                    SearchPattern = new List<string>()
                };
                foreach (var rule in groupedRule)
                {
                    PathToSearchPattern(rule, folderArchive.SearchPattern);
                }
                // De-duplicated because several rules can produce the same pattern. For example,
                // "a" and "a\" both yield "a\*".
                folderArchive.SearchPattern = folderArchive.SearchPattern.Distinct().ToList();
                folderArchive.ExcludePattern = new List<string>();

                //omit archave creation for network drives when applyToLocalOnly is true
                if (fromPortabilitySetting.ApplyFilesystemRulesToLocalOnly)
                {
                    // The local-only check runs after the patterns are built, so a skipped folder
                    // still costs the pattern work but is never added.
                    if (_directoryManager.IsNetworkDrive(folderArchive.FolderPath) || _directoryManager.IsUnc(folderArchive.FolderPath))
                    {
                        _logManager.WriteDebug("skipping folder " + folderArchive.FolderPath + ", local only flag is true and path is network drive or unc");
                        //skip
                        continue;
                    }
                }

                toClassicArchive.FolderArchives.Add(folderArchive);
            }

            // add excludes
            var groups = fromPortabilitySetting.PortabilityRuleset.FilesystemRules
                .Where(filesystemRule => filesystemRule.Operation == RuleOperationType.Exclude)
                .GroupBy(rule => rule.Folder);
            foreach (var grouping in groups)
            {
                var firstRule = grouping.First();
                var folderArchive = toClassicArchive.FolderArchives.FirstOrDefault(folderInfo => folderInfo.Folder == firstRule.Folder);
                if (folderArchive != null)
                {
                    foreach (var filesystemRule in grouping)
                    {
                        // A Custom exclude without '|' would turn into "*" in PathToSearchPattern
                        // and exclude the whole folder, so such rules are skipped instead.
                        if (filesystemRule.Folder == FilesystemFolderType.Custom)
                        {
                            //special case where the alias isn't set
                            if (!(filesystemRule.Path ?? "").Contains('|'))
                            {
                                continue;
                            }
                        }
                        PathToSearchPattern(filesystemRule, folderArchive.ExcludePattern);
                        folderArchive.ExcludePattern = folderArchive.ExcludePattern.Distinct().ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Sorts registry rules into six lists by operation (Exclude versus Merge or Copy) and
        /// scope (whole tree, key with values only, single value). Every entry has the form
        /// "&lt;full hive name&gt;\&lt;path&gt;", e.g. "HKEY_CURRENT_USER\Software\App". Rules with
        /// any other operation or scope are ignored, and a matching rule with an unexpected hive
        /// throws from ToFullName.
        /// </summary>
        private void TranslateRegistryArchive(PortabilitySetting fromPortabilitySetting, ClassicArchive toClassicArchive)
        {
            toClassicArchive.RegistryArchive = new RegistryArchive();
            toClassicArchive.RegistryArchive.File = Path.Combine(toClassicArchive.StagingPath, fromPortabilitySetting.Uid + ".reg");

            toClassicArchive.RegistryArchive.TreesToExclude = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Exclude && rule.Scope == RegistryScopeType.TreeWith)
                .Select(rule => ToFullName(rule.Hive) + "\\" + rule.Path)
                .ToList();

            var exclusions = toClassicArchive.RegistryArchive.TreesToExclude;
            // Fixed policy and vendor trees under both hives are always excluded in addition to
            // the ruleset's own tree excludes. They are appended to the same list object that
            // TreesToExclude holds.
            exclusions.Add(ToFullName(PortabilityRegistryHiveType.CurrentUser) + "\\Software\\Renvetor Labs");
            exclusions.Add(ToFullName(PortabilityRegistryHiveType.CurrentUser) + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies");
            exclusions.Add(ToFullName(PortabilityRegistryHiveType.CurrentUser) + "\\Software\\Policies");
            exclusions.Add(ToFullName(PortabilityRegistryHiveType.LocalMachine) + "\\Software\\Renvetor Labs");
            exclusions.Add(ToFullName(PortabilityRegistryHiveType.LocalMachine) + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies");
            exclusions.Add(ToFullName(PortabilityRegistryHiveType.LocalMachine) + "\\Software\\Policies");

            toClassicArchive.RegistryArchive.KeysToExclude = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Exclude && rule.Scope == RegistryScopeType.TreeOnlyWithValues)
                .Select(rule => ToFullName(rule.Hive) + "\\" + rule.Path)
                .ToList();

            toClassicArchive.RegistryArchive.ValuesToExclude = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Exclude && rule.Scope == RegistryScopeType.Value)
                .Select(rule => ToFullName(rule.Hive) + "\\" + rule.Path)
                .ToList();

            toClassicArchive.RegistryArchive.TreesToInclude = fromPortabilitySetting
               .PortabilityRuleset
               .RegistryRules
               .Where(rule => (rule.Operation == RuleOperationType.Merge || rule.Operation == RuleOperationType.Copy) && rule.Scope == RegistryScopeType.TreeWith)
               .Select(rule => ToFullName(rule.Hive) + "\\" + rule.Path)
               .ToList();

            toClassicArchive.RegistryArchive.KeysToInclude = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => (rule.Operation == RuleOperationType.Merge || rule.Operation == RuleOperationType.Copy) && rule.Scope == RegistryScopeType.TreeOnlyWithValues)
                .Select(rule => ToFullName(rule.Hive) + "\\" + rule.Path)
                .ToList();

            toClassicArchive.RegistryArchive.ValuesToInclude = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => (rule.Operation == RuleOperationType.Merge || rule.Operation == RuleOperationType.Copy) && rule.Scope == RegistryScopeType.Value)
                .Select(rule => ToFullName(rule.Hive) + "\\" + rule.Path)
                .ToList();
        }

        /// <summary>
        /// Builds the registry ini's delete lists from Copy rules only, by the same three scopes as
        /// the archive lists. HKCU paths carry no hive prefix, while HKLM paths get
        /// "HKEY_LOCAL_MACHINE\". Example: "Software\App" gives "Software\App" for CurrentUser and
        /// "HKEY_LOCAL_MACHINE\Software\App" for LocalMachine.
        /// </summary>
        private void TranslateRegistryArchiveIni(PortabilitySetting fromPortabilitySetting, ClassicArchive toClassicArchive)
        {
            toClassicArchive.RegistryArchiveIni = new RegistryArchiveIni();
            // This "<uid>.ini" lives in the staging folder and is separate from the
            // RestoreMarkerFile of the same name under the save path.
            toClassicArchive.RegistryArchiveIni.File = Path.Combine(toClassicArchive.StagingPath, fromPortabilitySetting.Uid + ".ini");

            toClassicArchive.RegistryArchiveIni.TreesToDelete = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Copy && rule.Scope == RegistryScopeType.TreeWith)
                .Select(rule => ToFullNameUnlessHkcu(rule.Hive) + rule.Path)
                .ToList();

            toClassicArchive.RegistryArchiveIni.KeysToDelete = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Copy && rule.Scope == RegistryScopeType.TreeOnlyWithValues)
                .Select(rule => ToFullNameUnlessHkcu(rule.Hive) + rule.Path)
                .ToList();

            toClassicArchive.RegistryArchiveIni.ValuesToDelete = fromPortabilitySetting
                .PortabilityRuleset
                .RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Copy && rule.Scope == RegistryScopeType.Value)
                .Select(rule => ToFullNameUnlessHkcu(rule.Hive) + rule.Path)
                .ToList();
        }

        /// <summary>
        /// Returns the long hive name used as a prefix in registry paths. Any hive other than the
        /// two handled throws ArgumentException, which aborts the whole Translate call.
        /// </summary>
        private static string ToFullName(PortabilityRegistryHiveType portabilityRegistryHiveType)
        {
            switch (portabilityRegistryHiveType)
            {
                case PortabilityRegistryHiveType.LocalMachine:
                    return "HKEY_LOCAL_MACHINE";
                case PortabilityRegistryHiveType.CurrentUser:
                    return "HKEY_CURRENT_USER";
                default:
                    throw new ArgumentException("Unexpected portabilityRegistryHiveType = " + portabilityRegistryHiveType);
            }
        }

        /// <summary>
        /// Like ToFullName, but returns an empty string for CurrentUser and appends the backslash
        /// for LocalMachine, so callers concatenate the path directly.
        /// </summary>
        private static string ToFullNameUnlessHkcu(PortabilityRegistryHiveType portabilityRegistryHiveType)
        {
            switch (portabilityRegistryHiveType)
            {
                case PortabilityRegistryHiveType.LocalMachine:
                    return "HKEY_LOCAL_MACHINE" + "\\";
                case PortabilityRegistryHiveType.CurrentUser:
                    return "";
                default:
                    throw new ArgumentException("Unexpected portabilityRegistryHiveType = " + portabilityRegistryHiveType);
            }
        }

        /// <summary>
        /// Resolves a folder type to its current path. Names that start with '%' are read as
        /// environment variables; the others are value names looked up first under the current
        /// user's "User Shell Folders" key and then under "Shell Folders". Custom returns null, and
        /// an unlisted type throws with the type name as message.
        /// </summary>
        internal static string ToPath(FilesystemFolderType filesystemFolderType)
        {
            string registryKeyResource;
            switch (filesystemFolderType)
            {
                case FilesystemFolderType.ApplicationData:
                    registryKeyResource = "AppData";
                    break;
                case FilesystemFolderType.Cookies:
                    registryKeyResource = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.Desktop:
                    registryKeyResource = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.Favorites:
                    registryKeyResource = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.History:
                    registryKeyResource = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.MyDocuments:
                    registryKeyResource = "Personal";
                    break;
                case FilesystemFolderType.ProgramGroup:
                    registryKeyResource = "Programs";
                    break;
                case FilesystemFolderType.Recent:
                    registryKeyResource = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.SendTo:
                    registryKeyResource = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.StartMenu:
                    registryKeyResource = "Start Menu";
                    break;
                case FilesystemFolderType.StartupGroup:
                    registryKeyResource = "Startup";
                    break;
                case FilesystemFolderType.UserProfile:
                    registryKeyResource = "%userprofile%";
                    break;
                case FilesystemFolderType.LocalApplicationData:
                    registryKeyResource = "Local AppData";
                    break;
                case FilesystemFolderType.ProgramFiles:
                    registryKeyResource = "%programfiles%";
                    break;
                case FilesystemFolderType.SystemDrive:
                    registryKeyResource = "%systemdrive%";
                    break;
                case FilesystemFolderType.SystemRoot:
                    registryKeyResource = "%systemroot%";
                    break;
                case FilesystemFolderType.MyMusic:
                    registryKeyResource = "My Music";
                    break;
                case FilesystemFolderType.MyPictures:
                    registryKeyResource = "My Pictures";
                    break;
                case FilesystemFolderType.MyVideo:
                    registryKeyResource = "My Video";
                    break;
                case FilesystemFolderType.TemporaryInternetFiles:
                    registryKeyResource = "Cache";
                    break;
                case FilesystemFolderType.NetHood:
                    registryKeyResource = "NetHood";
                    break;
                case FilesystemFolderType.PrintHood:
                    registryKeyResource = "PrintHood";
                    break;
                case FilesystemFolderType.Templates:
                    registryKeyResource = "Templates";
                    break;
                case FilesystemFolderType.Links:
                    // The braced strings are used as registry value names in the same lookup as
                    // the plain names above.
                    registryKeyResource = "{BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968}";
                    break;
                case FilesystemFolderType.Contacts:
                    registryKeyResource = "{56784854-C6CB-462B-8169-88E350ACB882}";
                    break;
                case FilesystemFolderType.Searches:
                    registryKeyResource = "{7D1D3A04-DEBB-4115-95CF-2F29DA2920DA}";
                    break;
                case FilesystemFolderType.RoamingTiles:
                    registryKeyResource = "{00BCFC5A-ED94-4E48-96A1-3F6217F21990}";
                    break;
                case FilesystemFolderType.Libraries:
                    registryKeyResource = "{1B3EA5DC-B587-4786-B4EF-BD1DC332AEAE}";
                    break;
                case FilesystemFolderType.Custom:
                    registryKeyResource = null;
                    break;
                default:
                    throw new Exception(filesystemFolderType.ToString());
            }

            if (registryKeyResource == null)
            {
                return null;
            }

            // Environment-variable results always end in a backslash. A missing variable gives
            // "\". Example: "%systemdrive%" reads SystemDrive, say "C:", and returns "C:\".
            if (registryKeyResource.StartsWith("%"))
            {
                //environment variable
                var path = (Environment.GetEnvironmentVariable(registryKeyResource.TrimStart('%').TrimEnd('%')) ?? "");
                if (!path.EndsWith("\\"))
                {
                    path += "\\";
                }
                return path;
            }

            // Registry.GetValue returns null when the named value is absent, which lets the lookup
            // fall through to the second key.
            var value1 = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", registryKeyResource, null);
            if (value1 != null)
            {
                return value1.ToString();
            }
            var value2 = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", registryKeyResource, null);
            if (value2 != null)
            {
                return value2.ToString();
            }
            // Null here flows into FolderArchive.FolderPath for a non-custom folder whose value is
            // missing under both keys.
            return null;
        }

        /// <summary>
        /// Gives the stable, space-free name used for staging files. It differs from ToPath's
        /// lookup string for several types, e.g. StartMenu maps to "StartMenu" here but to "Start
        /// Menu" in ToPath. An unlisted type throws with the type name as message.
        /// </summary>
        internal static string ToName(FilesystemFolderType filesystemFolderType)
        {
            string name;
            switch (filesystemFolderType)
            {
                case FilesystemFolderType.ApplicationData:
                    name = "AppData";
                    break;
                case FilesystemFolderType.Cookies:
                    name = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.Desktop:
                    name = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.Favorites:
                    name = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.History:
                    name = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.MyDocuments:
                    name = "Personal";
                    break;
                case FilesystemFolderType.ProgramGroup:
                    name = "Programs";
                    break;
                case FilesystemFolderType.Recent:
                    name = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.SendTo:
                    name = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.StartMenu:
                    name = filesystemFolderType.ToString();
                    break;
                case FilesystemFolderType.StartupGroup:
                    name = "Startup";
                    break;
                case FilesystemFolderType.UserProfile:
                    name = "UserProfile";
                    break;
                case FilesystemFolderType.LocalApplicationData:
                    name = "LocalAppData";
                    break;
                case FilesystemFolderType.ProgramFiles:
                    name = "ProgramFiles";
                    break;
                case FilesystemFolderType.SystemDrive:
                    name = "SystemDrive";
                    break;
                case FilesystemFolderType.SystemRoot:
                    name = "SystemRoot";
                    break;
                case FilesystemFolderType.MyMusic:
                    name = "MyMusic";
                    break;
                case FilesystemFolderType.MyPictures:
                    name = "MyPictures";
                    break;
                case FilesystemFolderType.MyVideo:
                    name = "MyVideo";
                    break;
                case FilesystemFolderType.TemporaryInternetFiles:
                    name = "TemporaryInternetFiles";
                    break;
                case FilesystemFolderType.NetHood:
                    name = "NetHood";
                    break;
                case FilesystemFolderType.PrintHood:
                    name = "PrintHood";
                    break;
                case FilesystemFolderType.Templates:
                    name = "Templates";
                    break;
                case FilesystemFolderType.Links:
                    name = "Links";
                    break;
                case FilesystemFolderType.Contacts:
                    name = "Contacts";
                    break;
                case FilesystemFolderType.Searches:
                    name = "Searches";
                    break;
                case FilesystemFolderType.RoamingTiles:
                    name = "RoamingTiles";
                    break;
                case FilesystemFolderType.Libraries:
                    name = "Libraries";
                    break;
                case FilesystemFolderType.Custom:
                    name = "Custom";
                    break;
                default:
                    throw new Exception(filesystemFolderType.ToString());
            }
            return name;
        }

        /// <summary>
        /// Exact inverse of ToName: for each folder type handled there, ToFolder(ToName(type))
        /// returns the same type. Matching is case-sensitive, and any other string throws an
        /// Exception whose message is the input.
        /// </summary>
        internal static FilesystemFolderType ToFolder(string folderName)
        {
            switch (folderName)
            {
                case "AppData":
                    return FilesystemFolderType.ApplicationData;
                case "Cookies":
                    return FilesystemFolderType.Cookies;
                case "Desktop":
                    return FilesystemFolderType.Desktop;
                case "Favorites":
                    return FilesystemFolderType.Favorites;
                case "History":
                    return FilesystemFolderType.History;
                case "Personal":
                    return FilesystemFolderType.MyDocuments;
                case "Programs":
                    return FilesystemFolderType.ProgramGroup;
                case "Recent":
                    return FilesystemFolderType.Recent;
                case "SendTo":
                    return FilesystemFolderType.SendTo;
                case "StartMenu":
                    return FilesystemFolderType.StartMenu;
                case "Startup":
                    return FilesystemFolderType.StartupGroup;
                case "UserProfile":
                    return FilesystemFolderType.UserProfile;
                case "LocalAppData":
                    return FilesystemFolderType.LocalApplicationData;
                case "ProgramFiles":
                    return FilesystemFolderType.ProgramFiles;
                case "SystemDrive":
                    return FilesystemFolderType.SystemDrive;
                case "SystemRoot":
                    return FilesystemFolderType.SystemRoot;
                case "MyMusic":
                    return FilesystemFolderType.MyMusic;
                case "MyPictures":
                    return FilesystemFolderType.MyPictures;
                case "MyVideo":
                    return FilesystemFolderType.MyVideo;
                case "TemporaryInternetFiles":
                    return FilesystemFolderType.TemporaryInternetFiles;
                case "NetHood":
                    return FilesystemFolderType.NetHood;
                case "PrintHood":
                    return FilesystemFolderType.PrintHood;
                case "Templates":
                    return FilesystemFolderType.Templates;
                case "Links":
                    return FilesystemFolderType.Links;
                case "Contacts":
                    return FilesystemFolderType.Contacts;
                case "Searches":
                    return FilesystemFolderType.Searches;
                case "RoamingTiles":
                    return FilesystemFolderType.RoamingTiles;
                case "Libraries":
                    return FilesystemFolderType.Libraries;
                case "Custom":
                    return FilesystemFolderType.Custom;
                default:
                    throw new Exception(folderName);
            }
        }
    }
}
