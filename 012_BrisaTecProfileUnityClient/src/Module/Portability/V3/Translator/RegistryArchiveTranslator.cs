/*
 * Turns one portability setting into the registry archive descriptions that a backup or restore
 * works from. The first Translate decides whether to split the setting. When subkey isolation is
 * on and some rule is user-scoped, each user-scoped Include or Exclude rule is expanded into
 * per-subkey settings, each a deep clone with a narrowed rule list, and each of these goes to the
 * second Translate. That overload groups the rule paths into required, included and excluded key
 * lists per scope, picks the text or binary registry format and the compression settings, and
 * builds an archive file name. One split shares a case-insensitive set of used file suffixes, so
 * its archives get distinct names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
    internal class RegistryArchiveTranslator : IRegistryArchiveTranslator
    {
        /// <summary>
        /// Supplies the compression level, archive format and archive file extension for a
        /// configuration; read on every call of the second Translate.
        /// </summary>
        private readonly IArchiveCompressionInfoTranslator _archiveCompressionInfoTranslator;

        /// <summary>
        /// Lists saved archives on restore and combines and splits archive paths.
        /// </summary>
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;
        /// <summary>
        /// Used only on backup, to enumerate the subkeys under a user-scoped rule's key.
        /// </summary>
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// Read only for PortabilityRegFormat, which picks the .reg or .lbr form.
        /// </summary>
        private readonly IPortabilitySettings _settingsManager;

        public RegistryArchiveTranslator(
            IArchiveCompressionInfoTranslator archiveCompressionInfoTranslator,
            IPortabilitySettings settingsManager, IRegistryManager registryManager,
            ICloudFileSystemReadWrite archiveFileSystem)
        {
            _archiveCompressionInfoTranslator = archiveCompressionInfoTranslator;

            _settingsManager = settingsManager;
            _registryManager = registryManager;
            _archiveFileSystem = archiveFileSystem;
        }

        /// <summary>
        /// With translateForBackup true, subkeys come from the live registry; otherwise they come
        /// from the names of archives already saved under SavePath, so a restore splits the same
        /// way the backup wrote. A single unsplit archive is returned when IsolateSubkeys is off or
        /// no rule is user-scoped.
        /// </summary>
        public IEnumerable<RegistryArchive> Translate(PortabilitySetting portabilitySetting, Configuration configuration,
            bool translateForBackup)
        {
            if (portabilitySetting.IsolateSubkeys)
            {
                var anyUserScoped =
                    portabilitySetting.PortabilityRuleset.RegistryRules.Any(x => x.Scope == RegistryScopeType.User);

                if (anyUserScoped)
                {
                    // Shared by every nested Translate call below, so each archive's suffix is
                    // unique across the whole split, compared ignoring case.
                    var uniqueFileSubNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    var registryArchives = new List<RegistryArchive>();
                    // Each User-scoped Include or Exclude rule becomes one or more archives.
                    // Required and Exclude rules are copied into every archive.
                    var applicationIncludeRegistryRules = portabilitySetting.PortabilityRuleset.RegistryRules
                        .Where(rule =>
                            (rule.Operation == RuleOperationType.Include ||
                             rule.Operation == RuleOperationType.Exclude) &&
                            rule.Scope == RegistryScopeType.User).ToList();
                    // HkcuClasses and HklmClasses rules are kept in only the first archive built
                    // below. Later archives keep only Required and Exclude rules, so class keys go
                    // into exactly one archive.
                    var includedBackupAlready = false;
                    foreach (var applicationRegistryRule in applicationIncludeRegistryRules)
                    {
                        var subNames = new List<string>();

                        // backup
                        if (translateForBackup)
                        {
                            // Example: hive CurrentUser and path Software\Vendor give
                            // HKEY_CURRENT_USER\Software\Vendor, and each immediate subkey name
                            // under it becomes its own archive.
                            var key = ToFullName(applicationRegistryRule.Hive) + @"\" + applicationRegistryRule.Path;
                            // A null result leaves subNames empty, so the whole rule becomes one
                            // archive below; GetSubKeys is called again to fetch the names.
                            if (_registryManager.GetSubKeys(key, RegistryView.Default) != null)
                                subNames.AddRange(_registryManager.GetSubKeys(key, RegistryView.Default));
                        }
                        // restore
                        else
                        {
                            var fileNames = new List<string>();
                            // The four patterns cover both registry forms in both compression
                            // forms. The result depends only on SavePath and Uid, so on restore
                            // every rule in the loop gets the same subnames.
                            fileNames.AddRange(_archiveFileSystem.Directory.GetFiles(portabilitySetting.SavePath,
                                portabilitySetting.Uid + ".*.reg.lou", SearchOption.TopDirectoryOnly));

                            fileNames.AddRange(_archiveFileSystem.Directory.GetFiles(portabilitySetting.SavePath,
                                portabilitySetting.Uid + ".*.reg.7z", SearchOption.TopDirectoryOnly));

                            fileNames.AddRange(_archiveFileSystem.Directory.GetFiles(portabilitySetting.SavePath,
                                portabilitySetting.Uid + ".*.lbr.lou", SearchOption.TopDirectoryOnly));

                            fileNames.AddRange(_archiveFileSystem.Directory.GetFiles(portabilitySetting.SavePath,
                                portabilitySetting.Uid + ".*.lbr.7z", SearchOption.TopDirectoryOnly));


                            foreach (var filename in fileNames)
                            {
                                var shortFilename = _archiveFileSystem.Path.GetFileName(filename) ?? "";
                                // For a name of the form Uid.suffix.format.ext, the second
                                // dot-separated piece is the suffix written by the second
                                // Translate: abc.Office.lbr.lou gives Office.
                                subNames.Add(shortFilename.Split('.')[1]);
                            }

                            // A .reg and an .lbr archive, or a .lou and a .7z one, with the same
                            // suffix refer to the same subkey, so repeats are dropped; Distinct
                            // here compares case-sensitively.
                            subNames = subNames.Distinct().ToList();
                        }

                        // The last path segment names the archive when the rule is not split:
                        // Software\Vendor\App gives App, a path with no backslash is used whole,
                        // and an empty path gives null, so the file name gets no suffix.
                        var subkey = string.IsNullOrEmpty(applicationRegistryRule.Path)
                            ? null
                            : applicationRegistryRule.Path.Contains("\\")
                                ? applicationRegistryRule.Path.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries)
                                    .Last()
                                : applicationRegistryRule.Path;

                        // archives with no subkeys
                        if (subNames.Count == 0)
                        {
                            // create a ruleset
                            var subPortabilitySetting = ObjectDeepCloner.Clone(portabilitySetting);

                            // remove include rules
                            if (!includedBackupAlready)
                            {
                                subPortabilitySetting.PortabilityRuleset.RegistryRules = subPortabilitySetting
                                    .PortabilityRuleset.RegistryRules.Where(
                                        x => x.Scope == RegistryScopeType.HkcuClasses ||
                                             x.Scope == RegistryScopeType.HklmClasses ||
                                             x.Operation == RuleOperationType.Required ||
                                             x.Operation == RuleOperationType.Exclude).ToList();
                                includedBackupAlready = true;
                            }
                            else
                            {
                                subPortabilitySetting.PortabilityRuleset.RegistryRules = subPortabilitySetting
                                    .PortabilityRuleset.RegistryRules.Where(
                                        x => x.Operation == RuleOperationType.Required ||
                                             x.Operation == RuleOperationType.Exclude).ToList();
                            }

                            // add the current include/exlude rule
                            subPortabilitySetting.PortabilityRuleset.RegistryRules.Add(applicationRegistryRule);

                            // Here the suffix comes from the rule's own key, via the last path
                            // segment computed above.
                            registryArchives.AddRange(
                                Translate(subPortabilitySetting, configuration, subkey, uniqueFileSubNames));
                        }
                        else
                        {
                            // One archive per subkey name; on restore these names are suffixes
                            // read back from file names.
                            foreach (var subName in subNames)
                            {
                                // create a ruleset
                                var subPortabilitySetting = ObjectDeepCloner.Clone(portabilitySetting);
                                // Unlike the no-subkey branch, class-scoped rules are never kept
                                // here; they go into the classes archive built after this loop.
                                subPortabilitySetting.PortabilityRuleset.RegistryRules = subPortabilitySetting
                                    .PortabilityRuleset.RegistryRules.Where(x =>
                                        x.Operation == RuleOperationType.Required ||
                                        x.Operation == RuleOperationType.Exclude).ToList();

                                var subIncludeRegistryRule = new RegistryRule();
                                subIncludeRegistryRule.Hive = applicationRegistryRule.Hive;
                                subIncludeRegistryRule.Operation = applicationRegistryRule.Operation;
                                // Each subkey gets its own rule under the parent path. Other
                                // Include rules were removed above, so this archive holds just
                                // that subkey, less what the Exclude rules name, plus the Required
                                // rules.
                                subIncludeRegistryRule.Path = applicationRegistryRule.Path + "\\" + subName;
                                subIncludeRegistryRule.Scope = applicationRegistryRule.Scope;

                                subPortabilitySetting.PortabilityRuleset.RegistryRules.Add(subIncludeRegistryRule);

                                // The raw subkey name is passed as the suffix; the second
                                // Translate strips non-alphanumerics and adds a counter on a
                                // clash.
                                registryArchives.AddRange(Translate(subPortabilitySetting, configuration, subName,
                                    uniqueFileSubNames));
                            }

                            // add the classes archive if applicable

                            {
                                // Built for every rule that has subkeys, whatever
                                // includedBackupAlready says; only its rule list depends on that
                                // flag.
                                var subPortabilitySetting = ObjectDeepCloner.Clone(portabilitySetting);
                                // remove include rules
                                if (!includedBackupAlready)
                                {
                                    subPortabilitySetting.PortabilityRuleset.RegistryRules = subPortabilitySetting
                                        .PortabilityRuleset.RegistryRules.Where(
                                            x => x.Scope == RegistryScopeType.HkcuClasses ||
                                                 x.Scope == RegistryScopeType.HklmClasses ||
                                                 x.Operation == RuleOperationType.Required ||
                                                 x.Operation == RuleOperationType.Exclude).ToList();
                                    includedBackupAlready = true;
                                }
                                else
                                {
                                    subPortabilitySetting.PortabilityRuleset.RegistryRules = subPortabilitySetting
                                        .PortabilityRuleset.RegistryRules.Where(
                                            x => x.Operation == RuleOperationType.Required ||
                                                 x.Operation == RuleOperationType.Exclude).ToList();
                                }

                                var thisApplicationRegistryRule = new RegistryRule();
                                thisApplicationRegistryRule.Hive = applicationRegistryRule.Hive;
                                thisApplicationRegistryRule.Operation = applicationRegistryRule.Operation;
                                thisApplicationRegistryRule.Path = applicationRegistryRule.Path;
                                // Same hive and path as the parent rule but with HkcuClasses
                                // scope, so the second Translate lists it among the class keys
                                // rather than the user keys, which the subkey archives above
                                // already cover.
                                thisApplicationRegistryRule.Scope = RegistryScopeType.HkcuClasses;

                                subPortabilitySetting.PortabilityRuleset.RegistryRules.Add(thisApplicationRegistryRule);

                                registryArchives.AddRange(Translate(subPortabilitySetting, configuration, subkey,
                                    uniqueFileSubNames));
                            }
                        }
                    }

                    // Holds the archives from every rule in rule order; on this split path no
                    // extra unsplit archive is added.
                    return registryArchives;
                }
            }

            // A null fileSubName gives an archive named just Uid plus extensions, and a null set
            // skips suffix deduplication.
            return Translate(portabilitySetting, configuration, null, null);
        }

        /// <summary>
        /// Builds one archive from the rules in portabilitySetting and returns it in a list so both
        /// overloads share a return type. fileSubName becomes the file suffix; uniqueFileSubNames,
        /// when given, is read and updated so that callers splitting one setting get distinct
        /// names.
        /// </summary>
        public IEnumerable<RegistryArchive> Translate(PortabilitySetting portabilitySetting, Configuration configuration,
            string fileSubName, HashSet<string> uniqueFileSubNames)
        {
            // The out values go into the archive unchanged; fileExtension is appended after the
            // .reg or .lbr part of the file name.
            _archiveCompressionInfoTranslator.Translate(configuration,
                out var louCompressionLevel,
                out var louArchiveFormat,
                out var fileExtension);

            // Each list holds full key names, hive name plus backslash plus rule path, grouped by
            // operation and scope. ToFullName throws for any hive other than CurrentUser or
            // LocalMachine, so one such rule fails the whole call.
            var registryKeysRequired = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Required &&
                               rule.Scope == RegistryScopeType.User)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();
            // These six vendor and policy keys under both hives are added to every archive after
            // the user Required rules, whatever the rules say.
            registryKeysRequired.Add(ToFullName(PortabilityRegistryHiveType.CurrentUser) + @"\Software\Renvetor Labs");
            registryKeysRequired.Add(ToFullName(PortabilityRegistryHiveType.CurrentUser) + @"\Software\Microsoft\Windows\CurrentVersion\Policies");
            registryKeysRequired.Add(ToFullName(PortabilityRegistryHiveType.CurrentUser) + @"\Software\Policies");

            registryKeysRequired.Add(ToFullName(PortabilityRegistryHiveType.LocalMachine) + @"\Software\Renvetor Labs");
            registryKeysRequired.Add(ToFullName(PortabilityRegistryHiveType.LocalMachine) + @"\Software\Microsoft\Windows\CurrentVersion\Policies");
            registryKeysRequired.Add(ToFullName(PortabilityRegistryHiveType.LocalMachine) + @"\Software\Policies");

            var registryKeysRequiredClasses = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Required &&
                               rule.Scope == RegistryScopeType.HkcuClasses)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            var registryKeysRequiredMachineClasses = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Required &&
                               rule.Scope == RegistryScopeType.HklmClasses)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            // Exclude rules are listed here as well as in the excluded lists, so an excluded key
            // also appears among the included keys of its scope.
            var registryKeysIncluded = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => (rule.Operation == RuleOperationType.Include ||
                                rule.Operation == RuleOperationType.Exclude) &&
                               rule.Scope == RegistryScopeType.User)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            var registryKeysIncludedClasses = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => (rule.Operation == RuleOperationType.Include ||
                                rule.Operation == RuleOperationType.Exclude) &&
                               rule.Scope == RegistryScopeType.HkcuClasses)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            var registryKeysIncludedMachineClasses = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => (rule.Operation == RuleOperationType.Include ||
                                rule.Operation == RuleOperationType.Exclude) &&
                               rule.Scope == RegistryScopeType.HklmClasses)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            var registryKeysExcluded = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Exclude && rule.Scope == RegistryScopeType.User)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            var registryKeysExcludedClasses = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Exclude && rule.Scope == RegistryScopeType.HkcuClasses)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            var registryKeysExcludedMachineClasses = portabilitySetting.PortabilityRuleset.RegistryRules
                .Where(rule => rule.Operation == RuleOperationType.Exclude && rule.Scope == RegistryScopeType.HklmClasses)
                .Select(rule => ToFullName(rule.Hive) + @"\" + rule.Path).ToList();

            // These defaults match the Lbr case; the switch below always overwrites them or
            // throws.
            var fileExtensionForReg = ".lbr";
            var regFormat = Format.Lbr;
            // An unset (blank) setting is written as binary ".lbr". Any other value outside the three cases
            // throws.
            switch (_settingsManager.PortabilityRegFormat)
            {
                case Format.Lbr:
                    fileExtensionForReg = ".lbr";
                    regFormat = Format.Lbr;
                    break;
                case Format.Reg:
                    fileExtensionForReg = ".reg";
                    regFormat = Format.Reg;
                    break;
                case Format.Unassigned:
                    fileExtensionForReg = ".lbr";
                    regFormat = Format.Lbr;
                    break;
                default:
                    throw new Exception("unexpected RegFormat " + _settingsManager.PortabilityRegFormat);
            }


            // Appending an empty string turns a null SavePath into an empty one before
            // lower-casing; the lower-cased path is both the archive's source directory and the
            // base of fullFileName.
            var sourceDir = (portabilitySetting.SavePath + "").ToLowerInvariant();

            var uniqueFileName = "";
            if (!string.IsNullOrEmpty(fileSubName))
            {
                // Example: fileSubName "My App-2" gives ".MyApp2"; every run of characters other
                // than ASCII letters and digits is removed.
                uniqueFileName = "." + Regex.Replace(fileSubName, @"[^A-Za-z0-9]+", "");
            }

            var returnUniqueFileName = uniqueFileName;

            if (uniqueFileSubNames != null)
            {
                // Different subkeys can clean to the same suffix, or to suffixes that differ only
                // in case and so name the same file. A counter is appended until the suffix is
                // unused: ".MyApp", then ".MyApp1", then ".MyApp2". The empty suffix is
                // deduplicated the same way, giving "1", "2" and so on.
                if (uniqueFileSubNames.Contains(returnUniqueFileName))
                {
                    var indexCount = 1;
                    returnUniqueFileName = uniqueFileName + indexCount;
                    while (uniqueFileSubNames.Contains(returnUniqueFileName))
                    {
                        indexCount += 1;
                        returnUniqueFileName = uniqueFileName + indexCount;
                    }
                }

                // The chosen suffix is recorded even when it is unchanged, so later calls in the
                // same split see it as taken.
                uniqueFileSubNames.Add(returnUniqueFileName);
            }

            // Example: Uid abc, suffix .Office, Lbr format and an archive extension of .lou give
            // shortFileName abc.Office.lbr and a full name ending abc.Office.lbr.lou, the form
            // that the restore branch of the first Translate parses.
            var shortFileName = portabilitySetting.Uid + returnUniqueFileName +
                                fileExtensionForReg;
            var fullFileName = _archiveFileSystem.Path.Combine(sourceDir, shortFileName + fileExtension);
            // shortName carries the archive extension and shortFileName does not; the archive
            // receives both.
            var shortName = _archiveFileSystem.Path.GetFileName(fullFileName);

            // ForceSave and ForceRestore are copied from the setting unchanged.
            var registryArchive = new RegistryArchive(
                registryKeysRequired, registryKeysRequiredClasses, registryKeysRequiredMachineClasses,
                registryKeysIncluded, registryKeysIncludedClasses, registryKeysIncludedMachineClasses,
                registryKeysExcluded, registryKeysExcludedClasses, registryKeysExcludedMachineClasses,
                sourceDir, fullFileName, shortName, shortFileName, louCompressionLevel, louArchiveFormat, regFormat,
                portabilitySetting.ForceSave, portabilitySetting.ForceRestore);


            return new List<RegistryArchive>
            {
                registryArchive
            };
        }

        /// <summary>
        /// Maps the two supported hive values to the registry root names used in every key string;
        /// any other value throws ArgumentException.
        /// </summary>
        private static string ToFullName(PortabilityRegistryHiveType portabilityRegistryHiveType)
        {
            if (portabilityRegistryHiveType == PortabilityRegistryHiveType.LocalMachine) return @"HKEY_LOCAL_MACHINE";
            if (portabilityRegistryHiveType == PortabilityRegistryHiveType.CurrentUser) return @"HKEY_CURRENT_USER";

            throw new ArgumentException("Unexpected portabilityRegistryHiveType = " + portabilityRegistryHiveType);
        }
    }
}
