/*
 * Snapshots the registry state that registry module entries will change at sign-in, and puts it
 * back at sign-off. At logon, each entry whose filter passes is checked against the current
 * registry. Existing keys or values that the entry will change become Save rules in an in-memory
 * Configuration, and keys or values it will create are listed in DeleteRegEntries. WriteBackupData
 * then turns the rules into a zip archive and the list into a text delete file, both tied to a
 * per-user folder and named per module. At logoff, or at the next logon if that folder still
 * exists, RestoreBackupData restores the archive, deletes the listed keys and values, and removes
 * the files.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Backup;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Restore;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Path = System.IO.Path;
using LogAttribute = BrisaTec.ProfileUnity.Client.Framework.Logging.LogAttribute;

namespace BrisaTec.ProfileUnity.Client.Module.Reg
{
    using Module = BrisaTec.ProfileUnity.Client.Model.Module;

    internal class RegistryModuleLocalBackup : IRegistryModuleLocalBackup
    {
        /// <summary>
        /// Relative to the user profile folder; whether the combined folder exists is what gates
        /// logoff and the restore step at logon.
        /// </summary>
        internal const string ProfileUnityRegistryModuleLocalBackupSubFolder = @"ProfileUnity\RegistryModuleLocalBackup";
        /// <summary>
        /// Prefix of the archive Uid; the module's ToString text is appended, so different modules
        /// get different Uids.
        /// </summary>
        internal const string LocalRestoreFileName = "LocalRestoreData";
        /// <summary>
        /// Prefix of the delete file name; GetLocalDeleteFile appends the module's ToString text,
        /// so each module writes its own file in the shared folder.
        /// </summary>
        internal const string LocalDeleteFileName = "LocalDeleteData";
        private readonly IArchiveRegistryBackup _archiveRegistryBackup;
        private readonly IArchiveRegistryRestore _archiveRegistryRestore;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryArchiveTranslator _registryArchiveTranslator;
        private readonly IRegistryManager _registryManager;

        public RegistryModuleLocalBackup(ILogManager logManager, IRegistryManager registryManager,
            IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IComputerInfo computerInfo,
            IRegistryArchiveTranslator registryArchiveTranslator, IArchiveRegistryBackup archiveRegistryBackup,
            IArchiveRegistryRestore archiveRegistryRestore)
        {
            _logManager = logManager;
            _registryManager = registryManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _computerInfo = computerInfo;
            _registryArchiveTranslator = registryArchiveTranslator;
            _archiveRegistryBackup = archiveRegistryBackup;
            _archiveRegistryRestore = archiveRegistryRestore;
        }

        /// <summary>
        /// Rebuilt by Initialize on every logon and logoff. Backup appends rules to its single
        /// portability setting, and both WriteBackupData and RestoreBackupData translate that
        /// setting.
        /// </summary>
        private Configuration Configuration { get; set; }

        /// <summary>
        /// Keys and values that did not exist at logon and that the entries will create; Add fills
        /// this list and WriteBackupData writes it out.
        /// </summary>
        private List<DeleteRegEntry> DeleteRegEntries { get; set; }

        public virtual void Logon(IEnumerable<Registry> registries, Module module)
        {
            if (ShouldLogonBePerformed(registries))
                ProcessLogon(registries, module, false);
        }

        public virtual void Logoff(IEnumerable<Registry> registries, Module module)
        {
            // The registries argument plays no part at logoff; whether anything runs depends only
            // on the backup folder existing.
            if (ShouldLogoffBePerformed())
                ProcessLogoff(registries, module);
        }

        public virtual async void LogonAsync(IEnumerable<Registry> registries, Module module)
        {
            if (ShouldLogonBePerformed(registries))
                ProcessLogon(registries, module, false);
        }

        public virtual async void LogoffAsync(IEnumerable<Registry> registries, Module module)
        {
            if (ShouldLogoffBePerformed())
                ProcessLogoff(registries, module);
        }

        private bool ShouldLogonBePerformed(IEnumerable<Registry> registries)
        {
            // An empty sequence gives false. The same filters are checked again per entry in
            // ProcessLogon(Registry, bool), where failing entries are skipped.
            return registries.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldLogoffBePerformed()
        {
            // Checks only the shared folder and not this module's files, so a module whose files
            // are already gone still runs a restore, which then finds no files and does nothing.
            string folder = Path.Combine(_computerInfo.EnvironmentUserProfile, ProfileUnityRegistryModuleLocalBackupSubFolder);
            _logManager.WriteDebug($"ShouldLogoffBePerformed folder: " + folder);
            _logManager.WriteDebug($"Directory.Exists(folder): " + Directory.Exists(folder));
            return Directory.Exists(folder);
        }

        private void Initialize(Module module)
        {
            // Clears the state of any earlier call, so entries seen at one logon never carry into
            // another.
            DeleteRegEntries = new List<DeleteRegEntry>();
            Configuration = new Configuration();
            Configuration.CompressionType = CompressionType.Zip;
            var portabilitySetting = new PortabilitySetting();
            Configuration.PortabilitySettings.Add(portabilitySetting);
            portabilitySetting.Action = PortabilityActionFlag.Save;
            portabilitySetting.ApplyRegistryRules = true;
            // The same folder that ShouldLogoffBePerformed and GetLocalDeleteFile build, so the
            // gate and this module's files refer to one place.
            portabilitySetting.SavePath = Path.Combine(_computerInfo.EnvironmentUserProfile, ProfileUnityRegistryModuleLocalBackupSubFolder);
            portabilitySetting.Uid = LocalRestoreFileName + module.ToString();
            portabilitySetting.PortabilityRuleset = new PortabilityRuleset();
            // Starts empty; WriteBackupData skips archive creation while no rule has been added.
            portabilitySetting.PortabilityRuleset.RegistryRules = new List<RegistryRule>();
        }

        [LogAttribute(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogon(IEnumerable<Registry> registries, Module module, bool postLogon)
        {
            Initialize(module);
            _logManager.WriteDebug($"ProcessLogon(IList<Registry> registries, Model.Module module, bool postLogon)");
            _logManager.WriteDebug($"ShouldLogoffBePerformed(): " + module.GetDisplayName());

            // A backup left from an earlier session is rolled back first, so the state captured
            // below is read from the restored registry and not from values the module already
            // changed. The restore also removes the old files before new ones are written.
            if (ShouldLogoffBePerformed())
                RestoreBackupData(module);
            _logManager.WriteDebug($"registries count: " + registries.Count());
            foreach (var registry in registries)
            {
                _logManager.WriteDebug($"Registry: " + registry.Key + "//" + registry.Value + " " + registry.Data);
                var registry1 = registry;
                // Each entry runs in its own Handle call, separate from the final write, and fills
                // Configuration or DeleteRegEntries as a side effect through Add.
                _moduleErrorHandler.Handle(BrisaTec.ProfileUnity.Client.Model.Module.Registry, () => ProcessLogon(registry1, postLogon));
            }

            // Runs once after every entry has been examined, because the archive and the delete
            // file each hold the results of all entries together.
            _moduleErrorHandler.Handle(BrisaTec.ProfileUnity.Client.Model.Module.Registry, () => WriteBackupData(module));
        }

        [LogAttribute(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogoff(IEnumerable<Registry> registries, Module module)
        {
            // Initialize rebuilds the same setting and Uid that logon used, so translating it
            // finds the archive written then; no entries are examined at logoff.
            Initialize(module);
            _moduleErrorHandler.Handle(BrisaTec.ProfileUnity.Client.Model.Module.Registry, () => RestoreBackupData(module));
        }

        [LogAttribute]
        protected virtual void WriteBackupData(Module module)
        {
            if (Configuration.PortabilitySettings[0].PortabilityRuleset.RegistryRules.Count > 0)
            {
                // To create archive, Configuration must have at least PortabilityRegistryRules,
                // Otherwhise translator throws an error
                var archives = _registryArchiveTranslator.Translate(
                    Configuration.PortabilitySettings[0], Configuration, true).ToList();
                // One setting is expected to yield at most one archive. A second one raises
                // ArgumentException, and zero archives simply skips creation.
                if (archives.Count > 1)
                    throw new ArgumentException("registryArchives.Count != 1");
            
                if (archives.Count > 0)
                {
                    _logManager.WriteDebug($"creating archive file " + archives[0].File);
                    _archiveRegistryBackup.Create(archives[0]);
                }
            }

            if (DeleteRegEntries.Count > 0)
            {
                var sb = new StringBuilder();
                foreach (var deleteRegEntry in DeleteRegEntries)
                {
                    // A value entry has both properties set, a key entry only FullKey; for
                    // example, a missing key recorded as HKCU\Software\A is written as the line
                    // KEY HKCU\Software\A.
                    if (deleteRegEntry.FullKeyAndValue == null)
                        sb.AppendLine($"KEY {deleteRegEntry.FullKey}");
                    else
                        sb.AppendLine($"VALUE {deleteRegEntry.FullKeyAndValue}");
                }
                var deleteFile = GetLocalDeleteFile(module);
                var dirPath = Path.GetDirectoryName(deleteFile) ?? "";
                // Needed because the archive step is skipped when no rules exist, and then nothing
                // else has created the folder.
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
                _logManager.WriteDebug($"creating delete file " + deleteFile);
                // AppendLine ends each line with Environment.NewLine, which on Windows is the \r\n
                // that RestoreBackupData splits on.
                File.WriteAllText(deleteFile, sb.ToString());
            }
        }

        [LogAttribute]
        protected virtual void RestoreBackupData(Module module)
        {
            // Restore saved backup data

            var translatedArchives = _registryArchiveTranslator.Translate(
                Configuration.PortabilitySettings[0], Configuration, false).ToList();
            // Translating the same setting gives the archive path used at logon. A missing file
            // means nothing was backed up or it was already restored, and then this step is
            // skipped.
            if (translatedArchives.Count > 0 && File.Exists(translatedArchives[0].File))
            {
                _logManager.WriteDebug($"restoring from " + translatedArchives[0].File);
                _archiveRegistryRestore.Restore(translatedArchives[0]);
                _logManager.WriteDebug($"deleting file " + translatedArchives[0].File);
                // Deleted right after restoring, so a later logoff or logon cannot apply the same
                // snapshot a second time.
                File.Delete(translatedArchives[0].File);
            }

            var deleteFile = GetLocalDeleteFile(module);
            if (File.Exists(deleteFile))
            {
                _logManager.WriteDebug($"deleting from " + deleteFile);
                // delete any keys that were created
                var deleteEntries = File.ReadAllText(deleteFile).Split(new string[] { "\r\n" },
                    StringSplitOptions.RemoveEmptyEntries);
                foreach (var deleteEntry in deleteEntries)
                {
                    // The length checks skip a bare prefix with nothing after it, and lines with
                    // any other prefix are ignored. KEY removes the whole subtree, so children
                    // created below it go too.
                    if (deleteEntry.StartsWith("KEY ") && deleteEntry.Length > 4)
                    {
                        var key = deleteEntry.Substring(4);
                        _registryManager.DeleteSubKeyTree(key);
                    }
                    else if (deleteEntry.StartsWith("VALUE ") && deleteEntry.Length > 6)
                    {
                        string key = null, value = null;
                        // The text after the prefix is the full key and the value name joined
                        // together; it is split back into the two parts that DeleteValue needs.
                        LbrCommon.SplitKeyValue(deleteEntry.Substring(6), out key, out value);
                        _registryManager.DeleteValue(key, value);
                    }
                }

                if (File.Exists(deleteFile))
                {
                    _logManager.WriteDebug($"deleting file " + deleteFile);
                    File.Delete(deleteFile);
                }
            }

            // The folder is removed only once no module has files left in it, and that makes
            // ShouldLogoffBePerformed return false until the next sign-in writes a backup.
            var folder = Path.Combine(_computerInfo.EnvironmentUserProfile, ProfileUnityRegistryModuleLocalBackupSubFolder);
            if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
            {
                _logManager.WriteDebug($"deleting folder " + folder);
                Directory.Delete(folder, true);
            }
        }

        private string GetLocalDeleteFile(Module module)
        {
            // Yields the backup folder under the user profile, with LocalDeleteData followed by
            // the module's ToString text as the file name.
            return Path.Combine(Path.Combine(_computerInfo.EnvironmentUserProfile,
                ProfileUnityRegistryModuleLocalBackupSubFolder), LocalDeleteFileName + module.ToString());
        }

        [LogAttribute(Args = true)]
        protected virtual void ProcessLogon(Registry registry, bool postLogon)
        {
            _logManager.WriteDebug($"ProcessLogon(Registry registry, bool postLogon): " + registry);
            if (!_filterModule.Process(registry.Filter))
            {
                _logManager.WriteDebug($"Filter == false, will not process");
                return;
            }

            var fullKey = RegistryModule.GetFullKey(registry);
            var fullValue = RegistryModule.GetValue(registry);
            _logManager.WriteDebug($"key  : " + fullKey);
            _logManager.WriteDebug($"value: " + fullValue);
            // Key actions are judged by the key alone and value actions by the named value. For
            // WriteValue, a present key with an absent value therefore counts as not existing.
            var keyOrValueExists = registry.Action == RegistryActionType.AddKey || registry.Action == RegistryActionType.DeleteKey ? 
                _registryManager.HasKey(fullKey) : 
                _registryManager.HasValue(fullKey, fullValue);
            Add(registry, keyOrValueExists);
        }

        private void Add(Registry registry, bool keyOrValueExists)
        {
            // Existing targets that the action would change or remove are backed up, and missing
            // targets that it would create are recorded for deletion, so logoff returns each one
            // to its logon state. Any other action raises ArgumentException.
            if (keyOrValueExists)
            {
                // The key is already there and AddKey does not alter it, so logoff has nothing to
                // undo.
                if (registry.Action == RegistryActionType.AddKey)
                    // nothing to do
                    return;
                else if (registry.Action == RegistryActionType.DeleteKey)
                    // backup tree
                    Backup(registry);
                else if (registry.Action == RegistryActionType.DeleteValue)
                    // backup a single reg value
                    Backup(registry);
                else if (registry.Action == RegistryActionType.WriteValue)
                    // backup key and value
                    Backup(registry);
                else
                    throw new ArgumentException(registry.Action.GetType().Name + " " + registry.Action);
            }
            else
            {
                if (registry.Action == RegistryActionType.AddKey)
                {
                    // delete keys that do not exist

                    // Since we are creating a key, if there is a chain of key that does not exist we only need to know the bottom-most (parent-most) key that 
                    // does not exist, because if that does not exist then its children also cannot exist.  When we restore and delete keys we should start 
                    // at that bottom most key.

                    var keyThatDoesntExist = FindFirstKeyThatDoesntExist(RegistryModule.GetFullKey(registry)); 
                    // Null means no missing key was found. With the key known to be absent, that
                    // happens only when the full key has no backslash, so the key itself is
                    // recorded.
                    if (keyThatDoesntExist != null)
                        DeleteRegEntries.Add(new DeleteRegEntry { FullKey = keyThatDoesntExist });
                    else
                        DeleteRegEntries.Add(new DeleteRegEntry { FullKey = RegistryModule.GetFullKey(registry) });
                }
                else if (registry.Action == RegistryActionType.DeleteKey)
                {
                    // they key doesn't exist so don't do anything
                }
                else if (registry.Action == RegistryActionType.DeleteValue)
                {
                    // they key doesn't exist so don't do anything
                }
                else if (registry.Action == RegistryActionType.WriteValue)
                {
                    // delete keys that do not exist
                    var keyThatDoesntExist = FindFirstKeyThatDoesntExist(RegistryModule.GetFullKey(registry));
                    // Null here means the key exists and only the value is missing, so only the
                    // value is recorded. Otherwise, deleting the highest missing key removes the
                    // new value along with it.
                    if (keyThatDoesntExist != null)
                        DeleteRegEntries.Add(new DeleteRegEntry { FullKey = keyThatDoesntExist });
                    else
                        DeleteRegEntries.Add(new DeleteRegEntry { FullKey = RegistryModule.GetFullKey(registry), FullKeyAndValue = RegistryModule.GetFullKeyAndValue(registry) });
                }
                else
                    throw new ArgumentException(registry.Action.GetType().Name + " " + registry.Action);
            }
        }

        /// <summary>
        /// Example: for A\B\C\D where only A\B exists, the walk collects A\B\C\D, then A\B\C, and
        /// stops at A\B, so the last item, A\B\C, is returned. Returns null when the full key
        /// exists.
        /// </summary>
        internal string FindFirstKeyThatDoesntExist(string fullKey)
        {
            var keysThatDontExist = new List<string>();
            FindKeysThatDontExist(fullKey, keysThatDontExist);
            return keysThatDontExist.LastOrDefault();
        }

        internal void FindKeysThatDontExist(string fullKey, List<string> keysThatDontExist)
        {
            // A key without a backslash is a hive root and is never checked or recorded.
            if (!fullKey.Contains(@"\"))
                return;
            
            if (!_registryManager.HasKey(fullKey))
            {
                keysThatDontExist.Add(fullKey);
                // see if the key that doesn't exist has a parent that doesn't exist
                var parentKey = GetParentKey(fullKey);
                // Null once the parent would be a hive root, so the walk never tests the hive
                // itself.
                if (parentKey == null)
                    return;
                FindKeysThatDontExist(parentKey, keysThatDontExist);
            }
        }

        // Given HKCU\Software\Citrix, parent is HKCU\Software.  Given HKCU we return null.

        internal string GetParentKey(string fullKey)
        {
            if (!fullKey.Contains(@"\"))
                return null;
            var parentKey = fullKey.Substring(0, fullKey.LastIndexOf(@"\", StringComparison.Ordinal));
            // Given HKCU\Software, the parent would be HKCU, which has no backslash, so null is
            // returned here too and callers stop one level below the hive.
            if (!parentKey.Contains(@"\"))
                return null;
            return parentKey;
        }

        /// <summary>
        /// Adds a Save rule for the entry's current data. Key actions save the whole key, and value
        /// actions save only the single value, so the archive restores exactly what the entry
        /// touches.
        /// </summary>
        private void Backup(Registry registry)
        {
            // we let the archive file rules class deal with hive type etc, since we need to modify plenty of logic
            // instead of modifying logic in the files archive.

            Configuration.PortabilitySettings[0].PortabilityRuleset.RegistryRules.Add(
                new RegistryRule
                {
                    Hive = ToPortabilityRegistryHiveType(registry.Hive),
                    Operation = RuleOperationType.Save, // always backup since entry already existed
                    Path = registry.Action == RegistryActionType.DeleteKey || registry.Action == RegistryActionType.AddKey ?
                        RegistryModule.GetKey(registry) : RegistryModule.GetKeyAndValue(registry),
                    Scope = registry.Action == RegistryActionType.DeleteKey || registry.Action == RegistryActionType.AddKey ? 
                        RegistryScopeType.Key : RegistryScopeType.KeyAndValue
                }
            );
        }

        /// <summary>
        /// Only the LocalMachine and CurrentUser hives map to archive rules; any other hive raises
        /// ArgumentException, so no rule is added for that entry.
        /// </summary>
        private static PortabilityRegistryHiveType ToPortabilityRegistryHiveType(RegistryHiveType registryHiveType)
        {
            if (registryHiveType == RegistryHiveType.LocalMachine)
                return PortabilityRegistryHiveType.LocalMachine;
            else if (registryHiveType == RegistryHiveType.CurrentUser)
                return PortabilityRegistryHiveType.CurrentUser;
            else
                throw new ArgumentException(registryHiveType.GetType().Name + " " + registryHiveType);
        }

        /// <summary>
        /// A KEY entry has only FullKey set, while a VALUE entry also has FullKeyAndValue, which
        /// WriteBackupData checks to choose the line prefix.
        /// </summary>
        private class DeleteRegEntry
        {
            public string FullKey { get; set; }
            public string FullKeyAndValue { get; set; }
        }
    }
}
