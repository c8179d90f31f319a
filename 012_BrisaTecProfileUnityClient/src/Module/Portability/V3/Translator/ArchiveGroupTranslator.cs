/*
 * Builds ArchiveGroup models from portability settings, lists the archive file names and wildcard
 * patterns a configuration can produce, and splits settings that hold several custom filesystem
 * rules. Translate copies a setting's scalar fields and delegates folder and registry archives to
 * the injected translators. The PossibleFiles overloads share one static lock and, apart from the
 * ArchiveGroup overload, return lowercased, de-duplicated names. ExpandCustomFilesystemRules
 * rewrites configuration.PortabilitySettings and appends indexes to Uid values. File names built
 * from Uids before and after it therefore differ.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration = BrisaTec.ProfileUnity.Client.Common.Model.Configuration;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
    internal class ArchiveGroupTranslator : IArchiveGroupTranslator
    {
        #region Constructor, Fields

        /// <summary>
        /// The lock is static, so it serializes all instances. C# locks are re-entrant, so the
        /// Configuration overload can call the PortabilitySetting overload while already holding
        /// it.
        /// </summary>
        private static readonly object _lock = new object();

        private readonly IFolderArchiveTranslator _folderArchiveTranslator;

        private readonly IFolderPathTranslator _folderPathTranslator;
        private readonly ILogManager _logManager;
        private readonly IRegistryArchiveTranslator _registryArchiveTranslator;
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;

        #endregion Constructor, Fields

        #region Translate

        public ArchiveGroupTranslator(IFolderArchiveTranslator folderArchiveTranslator,
            IRegistryArchiveTranslator registryArchiveTranslator,
            IFolderPathTranslator folderPathTranslator,
            ILogManager logManager, ICloudFileSystemReadWrite archiveFileSystem)
        {
            _folderArchiveTranslator = folderArchiveTranslator;
            _registryArchiveTranslator = registryArchiveTranslator;
            _folderPathTranslator = folderPathTranslator;
            _logManager = logManager;
            _archiveFileSystem = archiveFileSystem;
        }

        public virtual ArchiveGroup Translate(PortabilitySetting portabilitySetting,
            Configuration configuration, bool translateForBackup)
        {
            // A null SavePath becomes an empty string, and the path is lowercased before it goes
            // into the group.
            var savePath = (portabilitySetting.SavePath ?? String.Empty).ToLowerInvariant();
            var uid = portabilitySetting.Uid;
            var compressionType = configuration.CompressionType;
            var action = portabilitySetting.Action;
            var applyRegistryRules = portabilitySetting.ApplyRegistryRules;
            var applyFilesystemRules = portabilitySetting.ApplyFilesystemRules;
            var saveOnce = portabilitySetting.SaveOnce;
            var restoreOnce = portabilitySetting.RestoreOnce;
            var restoreOnceTrackingPath = portabilitySetting.RestoreOnceTrackingPath;
            var applyFilesystemRulesToLocalOnly = portabilitySetting.ApplyFilesystemRulesToLocalOnly;
            // translateForBackup is passed unchanged to both the folder and registry translators,
            // which decide what it changes.
            var folderArchives = _folderArchiveTranslator.Translate(portabilitySetting, configuration, translateForBackup);
            var registryArchives = _registryArchiveTranslator.Translate(portabilitySetting, configuration, translateForBackup);

            return new ArchiveGroup(
                savePath,
                uid,
                compressionType,
                action,
                applyRegistryRules,
                applyFilesystemRules,
                saveOnce,
                restoreOnce,
                restoreOnceTrackingPath,
                applyFilesystemRulesToLocalOnly,
                folderArchives,
                registryArchives);
        }

        /// <summary>
        ///     Used to gather the files that will be created as a result of this ArchiveGroup
        /// </summary>
        public void PossibleFiles(ArchiveGroup archiveGroup, List<string> output)
        {
            lock (_lock)
            {
                // Appends to the caller's list without lowercasing or de-duplicating, unlike the
                // other overloads. Each folder archive adds two entries and each registry archive
                // adds one.
                foreach (var f in archiveGroup.FolderArchives)
                {
                    output.Add(f.File);
                    // legacy .path file
                    output.Add(f.File + ".path");
                }

                output.AddRange(archiveGroup.RegistryArchives.Select(x => x.File));
            }
        }

        /// <summary>
        ///     Used to gather the possible archive files (including .manifest, .path) from a configuration
        /// </summary>
        public List<string> PossibleFiles(Configuration configuration)
        {
            lock (_lock)
            {
                var output = new List<string>();

                // Each setting's names come from the PortabilitySetting overload below.
                foreach (var p in configuration.PortabilitySettings)
                {
                    output.AddRange(PossibleFiles(p));
                }

                // Lowercasing before Distinct makes de-duplication case-insensitive. Two settings
                // sharing a SavePath therefore contribute ProfileUnity.manifest only once.
                output = output
                    .Select(x => x.ToLowerInvariant())
                    .Distinct()
                    .ToList();

                return output;
            }
        }

        /// <summary>
        ///     Used to gather the possible archive files (including .manifest, .path) from a portability setting
        /// </summary>
        public List<string> PossibleFiles(PortabilitySetting portabilitySetting)
        {
            lock (_lock)
            {
                var output = new List<string>();

                // profileunity.manifest
                output.Add(_archiveFileSystem.Path.Combine(portabilitySetting.SavePath, "ProfileUnity.manifest"));

                // .7z files
                foreach (var f in portabilitySetting.PortabilityRuleset.FilesystemRules)
                {
                    // The base name is "{Uid}.{folder name}" under SavePath, where the folder
                    // translator supplies the name for each filesystem rule. Rules that resolve to
                    // the same name produce duplicates, which the final Distinct removes.
                    var baseSaveFilePath = _archiveFileSystem.Path.Combine(portabilitySetting.SavePath, $"{portabilitySetting.Uid}.{_folderPathTranslator.ToName(f.Folder)}");

                    output.Add($"{baseSaveFilePath}.7z");
                    output.Add($"{baseSaveFilePath}.lou");

                    output.Add($"{baseSaveFilePath}.7z.path");
                    output.Add($"{baseSaveFilePath}.lou.path");

                    output.Add($"{baseSaveFilePath}.7z.manifest");
                    output.Add($"{baseSaveFilePath}.lou.manifest");

                    // also current files may end with .n.<< extention >> also added restore once
                    output.Add($"{baseSaveFilePath}.*.7z");
                    output.Add($"{baseSaveFilePath}.*.lou");

                    output.Add($"{baseSaveFilePath}.*.7z.path");
                    output.Add($"{baseSaveFilePath}.*.lou.path");

                    output.Add($"{baseSaveFilePath}.*.7z.manifest");
                    output.Add($"{baseSaveFilePath}.*.lou.manifest");
                }

                // .lbr, reg types
                var baseFilePath = _archiveFileSystem.Path.Combine(portabilitySetting.SavePath, portabilitySetting.Uid);

                // .reg, .lbr, .lou.manfiest, .7z.manifest types
                output.Add($"{baseFilePath}.lbr");
                output.Add($"{baseFilePath}.reg");

                output.Add($"{baseFilePath}.lbr.lou");
                output.Add($"{baseFilePath}.lbr.7z");

                output.Add($"{baseFilePath}.reg.lou");
                output.Add($"{baseFilePath}.reg.7z");

                output.Add($"{baseFilePath}.lbr.lou.manifest");
                output.Add($"{baseFilePath}.lbr.7z.manifest");

                output.Add($"{baseFilePath}.reg.lou.manifest");
                output.Add($"{baseFilePath}.reg.7z.manifest");

                // The same wildcard scheme as for folders, applied to plain and compressed
                // .lbr/.reg files and their manifests.
                output.Add($"{baseFilePath}.*.lbr");
                output.Add($"{baseFilePath}.*.reg");

                output.Add($"{baseFilePath}.*.lbr.lou");
                output.Add($"{baseFilePath}.*.lbr.7z");

                output.Add($"{baseFilePath}.*.reg.lou");
                output.Add($"{baseFilePath}.*.reg.7z");

                output.Add($"{baseFilePath}.*.lbr.lou.manifest");
                output.Add($"{baseFilePath}.*.lbr.7z.manifest");

                output.Add($"{baseFilePath}.*.reg.lou.manifest");
                output.Add($"{baseFilePath}.*.reg.7z.manifest");

                // Lowercasing before Distinct means entries that differ only in case collapse into
                // one.
                output = output
                    .Select(x => x.ToLowerInvariant())
                    .Distinct()
                    .ToList();

                return output;
            }
        }

        /// <summary>
        ///     7z compressed archives only support one folder per archive, need to expand such 7z rules
        /// </summary>
        [Log]
        public virtual void ExpandCustomFilesystemRules(Configuration configuration)
        {
            // With no settings, the configuration is left untouched and only an info line is
            // logged.
            if (!configuration.PortabilitySettings.Any())
            {
                _logManager.WriteInfo("no portability settings, will not process");
                return;
            }

            var expandedSettings = new List<PortabilitySetting>();

            foreach (var p in configuration.PortabilitySettings)
            {
                // A missing ruleset or filesystem-rule list counts as zero custom rules instead of
                // throwing.
                var customRules = p.PortabilityRuleset?.FilesystemRules
                    ?.Where(x => x.Folder == FilesystemFolderType.Custom)
                    .ToList();

                if (customRules == null) customRules = new List<FilesystemRule>();

                // A setting with zero or one custom rule is kept as the same object, with its Uid
                // unchanged.
                if (customRules.Count <= 1)
                {
                    expandedSettings.Add(p);
                }
                else
                {
                    _logManager.WriteDebug($"found a portability setting with '{customRules.Count}' custom rules, will split it");

                    _logManager.WriteDebug("initial portability setting:");
                    _logManager.WriteDebug(p.Print());

                    // Example: Uid "abc" with three custom rules becomes "abc0", "abc1" and
                    // "abc2". "abc0" keeps every non-custom filesystem rule, the registry rules
                    // and custom rule 0. "abc1" and "abc2" each hold only their single custom
                    // rule. Split settings replace the original in its position.
                    for (var i = 0; i < customRules.Count; i++)
                    {
                        var rule = customRules[i];
                        // Every split is built from its own clone of the original setting.
                        var expandedSetting = p.Clone();

                        if (i == 0)
                        {
                            // Where/ToList builds a new list without the custom rules, then adds
                            // back only this split's rule.
                            expandedSetting.PortabilityRuleset.FilesystemRules = expandedSetting.PortabilityRuleset.FilesystemRules.Where(x => x.Folder != FilesystemFolderType.Custom).ToList();
                            expandedSetting.PortabilityRuleset.FilesystemRules.Add(rule);
                        }
                        else
                        {
                            // Only the first split keeps registry rules and non-custom filesystem
                            // rules, so they appear in exactly one archive group.
                            expandedSetting.PortabilityRuleset.RegistryRules.Clear();
                            expandedSetting.PortabilityRuleset.FilesystemRules.Clear();
                            expandedSetting.PortabilityRuleset.FilesystemRules.Add(rule);
                        }

                        // The index is appended to the original Uid, so split Uids differ from
                        // each other and from the Uid of the original setting.
                        expandedSetting.Uid += $"{i}";

                        _logManager.WriteDebug("new portability setting:");
                        _logManager.WriteDebug(expandedSetting.Print());

                        expandedSettings.Add(expandedSetting);
                    }
                }
            }

            // The whole list is replaced, including unsplit settings, and the original order is
            // preserved.
            configuration.PortabilitySettings = expandedSettings;
        }
        #endregion Translate
    }
}
