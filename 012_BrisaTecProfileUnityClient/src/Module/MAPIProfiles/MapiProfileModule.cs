/*
 * Applies the configured mail (MAPI) profiles for the current user at logon. It edits the per-user
 * profile registry tree and, when a profile must be created, builds a PRF settings file and hands
 * it to the installed Outlook. Logon first checks that at least one profile passes its filter,
 * then runs each profile separately through the module error handler. ProcessLogon picks the
 * action: delete one profile key, delete all profiles or all but the default, or create a profile
 * under one of three conditions. Creation branches on the detected Outlook major version: 8 and 9
 * run newprof.exe against a PRF from BuildPrf, 10 registers that PRF as ImportPRF and starts
 * Outlook through COM, and any other version does the same with BuildPrf_2k3 and a
 * version-specific key. The PickLogonProfile setting is forced to "0" while a profile is processed
 * and written back afterwards, and DefaultProfile is rewritten only when the chosen default
 * changed.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Module.Ini;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Path = System.IO.Path;
using ILogger = BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager;

namespace BrisaTec.ProfileUnity.Client.Module.MAPIProfiles
{
    /// <summary>
    /// Implements IMapiProfileModule; every collaborator comes in through the constructor and is
    /// kept in a readonly field.
    /// </summary>
    internal class MapiProfileModule : IMapiProfileModule
    {
        /// <summary>
        /// Registry key under which each mail profile is a subkey named after the profile, and
        /// whose DefaultProfile value names the default; appending "Work" to this key gives
        /// "...\Profiles\Work".
        /// </summary>
        private const string MapiRoot = @"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";

        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _cmdManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFileManager _fileManager;
        private readonly IFilterModule _filterModule;
        private readonly IIniParser _iniParser;
        private readonly ILogger _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryManager _regManager;
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// Only stores the injected services; no registry, file or COM work happens until Logon is
        /// called.
        /// </summary>
        public MapiProfileModule(ILogger logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
            IRegistryManager regManager, IComputerInfo computerInfo, ICommandLineManager cmdManager,
            ISettingsManager settingsManager, IIniParser iniParser, IFileManager fileManager,
            IAppPaths appPaths)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _regManager = regManager;
            _computerInfo = computerInfo;
            _cmdManager = cmdManager;
            _settingsManager = settingsManager;
            _iniParser = iniParser;
            _fileManager = fileManager;
            _appPaths = appPaths;
        }

        /// <summary>
        /// Entry point for a logon pass; when no profile in the list passes its filter, nothing is
        /// done at all, not even the prompt-setting write.
        /// </summary>
        public virtual void Logon(IList<MapiProfile> profiles)
        {
            if (ShouldLogonBePerformed(profiles))
            {
                ProcessLogon(profiles);
            }
        }

        private bool ShouldLogonBePerformed(IEnumerable<MapiProfile> profiles)
        {
            // Any stops at the first profile whose filter passes, and an empty list yields false.
            // One matching profile lets the whole list through to the per-profile check.
            return profiles.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<MapiProfile> profiles)
        {
            foreach (var profile in profiles)
            {
                // Each profile's work is handed to the error handler as a closure tagged with the
                // MAPI profiles module, so exceptions from one profile's registry, file or COM
                // work go to that handler.
                _moduleErrorHandler.Handle(Model.Module.MAPIProfiles, () => ProcessLogon(profile));
            }
        }

        [Log(Args = true)]
        protected virtual void ProcessLogon(MapiProfile profile)
        {
            // Repeats the filter test for this single profile, because Logon only proved that at
            // least one profile in the list matches.
            if (!_filterModule.Process(profile.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            _logManager.WriteDebug(profile);

            // Both values are read before any change, so the original default can be compared
            // afterwards and the original prompt setting restored.
            var defaultProfile = _regManager.GetValue(MapiRoot, "DefaultProfile", RegistryView.Default);
            var promptProfile = _regManager.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options", "PickLogonProfile", RegistryView.Default);
            // A missing or empty prompt setting is treated as "0", so the value written back at
            // the end is never empty.
            if (String.IsNullOrEmpty(promptProfile))
            {
                promptProfile = "0";
            }
            // Path.Combine only joins registry path segments with a backslash here; MapiRoot has
            // no trailing separator, so the name "Work" yields MapiRoot + "\Work".
            var mailProfileNameKey = Path.Combine(MapiRoot, profile.MailProfileName);

            _logManager.WriteDebug("defaultProfile     : " + defaultProfile);
            _logManager.WriteDebug("promptProfile      : " + promptProfile);
            _logManager.WriteDebug("mailProfileNameKey : " + mailProfileNameKey);
            _logManager.WriteDebug($"profile.Action     : {profile.Action}");

            // set prompt to none
            SetRegValue(@"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options", "PickLogonProfile", "0", RegistryValueKind.String);

            // Starts equal to the current default, so DefaultProfile is written later only if an
            // action below changes it.
            var newDefaultProfile = defaultProfile;
            switch (profile.Action)
            {
                case MapiProfileActionType.CreateProfile:
                    // Any key with the same name is removed first, so CreateProfile replaces an
                    // existing profile of that name instead of merging into it.
                    DeleteRegKey(mailProfileNameKey);
                    CreateMapiProfile(profile, MapiRoot);
                    if (profile.SetAsDefaultProfile)
                    {
                        newDefaultProfile = profile.MailProfileName;
                    }
                    break;
                case MapiProfileActionType.CreateOnlyWhenNoProfiles:
                    var subKeys = GetRegSubKeys(MapiRoot);
                    // A null or empty subkey list counts as no profiles. If one or more profile
                    // keys exist under any name, nothing is created and the default is left
                    // unchanged.
                    if (subKeys != null && subKeys.Length != 0)
                    {
                        _logManager.WriteDebug("will not create profile, other profiles exist");
                    }
                    else
                    {
                        CreateMapiProfile(profile, MapiRoot);
                        if (profile.SetAsDefaultProfile)
                        {
                            newDefaultProfile = profile.MailProfileName;
                        }
                    }
                    break;
                case MapiProfileActionType.CreateOnlyWhenNoProfileWithSameName:
                    // Only the exact name is checked; profiles with other names do not block
                    // creation.
                    if (RegHasKey(mailProfileNameKey))
                    {
                        _logManager.WriteDebug("will not create profile, other profile with same name exists");
                    }
                    else
                    {
                        CreateMapiProfile(profile, MapiRoot);
                        if (profile.SetAsDefaultProfile)
                        {
                            newDefaultProfile = profile.MailProfileName;
                        }
                    }
                    break;
                case MapiProfileActionType.DeleteProfile:
                    // If the deleted profile was the default, the default is cleared. For example,
                    // with default "Work", a DeleteProfile action on "Work" makes
                    // newDefaultProfile empty, and that empty value is then written as
                    // DefaultProfile.
                    if (defaultProfile == profile.MailProfileName)
                    {
                        newDefaultProfile = string.Empty;
                    }
                    DeleteRegKey(mailProfileNameKey);
                    break;
                case MapiProfileActionType.DeleteAllProfiles:
                    // Deleting the tree removes the root key itself, so the root is recreated
                    // empty right after and the default is cleared.
                    DeleteRegKey(MapiRoot);
                    // add back mapi root node
                    CreateRegKey(MapiRoot);
                    newDefaultProfile = string.Empty;
                    break;
                case MapiProfileActionType.DeleteAllProfilesExceptDefault:
                    // Every profile key whose name differs from the current default is deleted;
                    // the default profile and the DefaultProfile value are left as they were.
                    var subKeys1 = GetRegSubKeys(MapiRoot);
                    foreach(var subKey in subKeys1){
                        if (subKey != defaultProfile)
                        {
                            DeleteRegKey(Path.Combine(MapiRoot, subKey));
                        }
                    }
                    break;
            }

            // set default
            if (defaultProfile != newDefaultProfile)
            {
                // Guarantees that a non-null string reaches the registry as the DefaultProfile
                // string value.
                if (String.IsNullOrEmpty(newDefaultProfile))
                {
                    newDefaultProfile = String.Empty;
                }
                _logManager.WriteDebug("newDefaultProfile : " + newDefaultProfile);
                SetRegValue(MapiRoot, "DefaultProfile", newDefaultProfile, RegistryValueKind.String);
            }

            // replace prompt
            var newPromptProfile = string.IsNullOrEmpty(promptProfile) ? "0" : promptProfile;
            _logManager.WriteDebug("newPromptProfile  : " + newPromptProfile);
            // Restores the prompt setting captured at the start, or "0" when it was empty, undoing
            // the forced "0" written before the action.
            SetRegValue(@"HKEY_CURRENT_USER\Software\Microsoft\Exchange\Client\Options", "PickLogonProfile", newPromptProfile, RegistryValueKind.String);
        }

        /// <summary>
        /// Creates folders for the enabled data files, builds a PRF for the detected Outlook
        /// version and applies it. It returns early, with no registry changes, when the PRF path
        /// comes back empty.
        /// </summary>
        [Log]
        protected virtual void CreateMapiProfile(MapiProfile profile, string mapiRoot)
        {
            //Create the folders if they do not exist yet
            if (profile.EnablePersonalAddressBook)
            {
                // Only the parent directory of each enabled file path is created, and
                // Directory.CreateDirectory leaves an existing directory as it is; ?? "" replaces
                // the null that GetDirectoryName gives for a root or null path.
                Directory.CreateDirectory(Path.GetDirectoryName(profile.PersonalAddressBookPath) ?? "");
            }
            if (profile.EnablePersonalFolders)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(profile.PersonalFolderPath) ?? "");
            }
            if (profile.EnableOfflineFolders)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(profile.OfflineFolderPath) ?? "");
            }
            if (profile.EnableOfflineAddressBook)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(profile.OfflineAddressBookPath) ?? "");
            }

            var outlookVersion = _computerInfo.GetOutlookVersion();
            _logManager.WriteDebug($"outlookVersion : {outlookVersion}");
            // Versions 8 and 9 use the older PRF layout with newprof.exe, 10 uses the older layout
            // with ImportPRF, and every other value takes the default branch with the newer
            // layout.
            switch (outlookVersion)
            {
                case 8:
                case 9:
                    {
                        _logManager.WriteWarning("warning outlook 97,98,2000 no longer officially supported");

                        var clientPrf = BuildPrf(profile);
                        if (String.IsNullOrEmpty(clientPrf))
                        {
                            _logManager.WriteWarning("clientPrf is null or empty, will not continue");
                            return;
                        }

                        // When the offline file already exists, its permissions are removed
                        // through the file manager after the PRF is built and before newprof.exe
                        // runs.
                        if (profile.EnableOfflineFolders && File.Exists(profile.OfflineFolderPath))
                        {
                            _logManager.WriteDebug("removing perms from OfflineFolderPath : " + profile.OfflineFolderPath);
                            _fileManager.DeletePerm(profile.OfflineFolderPath);
                        }

                        // The PRF path is wrapped in quotes so a name with spaces stays one
                        // argument, giving for example -P "<temp>\MAPI-Work.prf".
                        _cmdManager.RunAndLogOutput("newprof.exe", "-P \"" + clientPrf + "\"");

                        // for some reason setting the offline folders will not work,
                        // so set the reg to the ost so the user does not have to go
                        // thru the file browser and sync

                        if (profile.EnableOfflineFolders && !_computerInfo.IsRemoteDesktopServicesRoleInstalled)
                        {
                            // Skipped when the Remote Desktop Services role is installed, matching
                            // BuildPrf, which leaves OfflineFolderPath empty in that case. The
                            // path is stored twice under the profile's subkey: once as a string
                            // and once as ASCII bytes.
                            SetRegValue(mapiRoot + @"\" + profile.MailProfileName + @"\13dbb0c8aa05101a9bb000aa002fc45a", "001e6610", profile.OfflineFolderPath, RegistryValueKind.String);
                            SetRegValue(mapiRoot + @"\" + profile.MailProfileName + @"\13dbb0c8aa05101a9bb000aa002fc45a", "001f6610", Encoding.ASCII.GetBytes(profile.OfflineFolderPath), RegistryValueKind.Binary);
                        }
                    }
                    break;
                case 10:
                    {
                        _logManager.WriteWarning("warning outlook 2002 no longer officially supported");

                        var clientPrf = BuildPrf(profile);
                        if (string.IsNullOrEmpty(clientPrf))
                        {
                            _logManager.WriteWarning("clientPrf is null or empty, will not continue");
                            return;
                        }

                        // backup
                        WriteProfileString(clientPrf, "General", "BackupProfile", "No");

                        // set reg to - works all versions up to 14
                        DeleteRegValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Setup", "First-Run");
                        // The generated PRF is registered as ImportPRF in the version 10 Setup key
                        // after First-Run is cleared, and StartOutlook below then launches Outlook
                        // through COM.
                        SetRegValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\10.0\Outlook\Setup", "ImportPRF", clientPrf, RegistryValueKind.String);

                        if (profile.EnableOfflineFolders && File.Exists(profile.OfflineFolderPath))
                        {
                            _logManager.WriteDebug("removing perms from OfflineFolderPath : " + profile.OfflineFolderPath);
                            _fileManager.DeletePerm(profile.OfflineFolderPath);
                        }

                        // Runs after the registry and permission changes; COM failures are only
                        // logged, so the offline folder values below are still written.
                        StartOutlook();

                        // for some reason setting the offline folders will not work,
                        // so set the reg to the ost so the user does not have to go
                        // thru the file browser and sync

                        if (profile.EnableOfflineFolders && !_computerInfo.IsRemoteDesktopServicesRoleInstalled)
                        {
                            SetRegValue(mapiRoot + @"\" + profile.MailProfileName + @"\13dbb0c8aa05101a9bb000aa002fc45a", "001e6610", profile.OfflineFolderPath, RegistryValueKind.String);
                            SetRegValue(mapiRoot + @"\" + profile.MailProfileName + @"\13dbb0c8aa05101a9bb000aa002fc45a", "001f6610", Encoding.ASCII.GetBytes(profile.OfflineFolderPath), RegistryValueKind.Binary);
                        }
                    }
                    break;
                default:
                    {
                        //Outlook 2k3 and later
                        var clientPrf = BuildPrf_2k3(profile);
                        if (string.IsNullOrEmpty(clientPrf))
                        {
                            _logManager.WriteWarning("clientPrf is null or empty, will not continue");
                            return;
                        }

                        // backup
                        WriteProfileString(clientPrf, "General", "BackupProfile", "No");

                        // set reg to - works all versions up to 14
                        DeleteRegValue($@"HKEY_CURRENT_USER\Software\Microsoft\Office\{outlookVersion}.0\Outlook\Setup", "First-Run");
                        // Same steps as the version 10 branch, but the Office key is built from
                        // the detected version; for example, 16 gives
                        // "...\Office\16.0\Outlook\Setup".
                        SetRegValue($@"HKEY_CURRENT_USER\Software\Microsoft\Office\{outlookVersion}.0\Outlook\Setup", "ImportPRF", clientPrf, RegistryValueKind.String);

                        if (profile.EnableOfflineFolders && File.Exists(profile.OfflineFolderPath))
                        {
                            _logManager.WriteDebug("removing perms from OfflineFolderPath : " + profile.OfflineFolderPath);
                            _fileManager.DeletePerm(profile.OfflineFolderPath);
                        }

                        StartOutlook();

                        // for some reason setting the offline folders will not work,
                        // so set the reg to the ost so the user does not have to go
                        // thru the file browser and sync
                        if (profile.EnableOfflineFolders && !_computerInfo.IsRemoteDesktopServicesRoleInstalled)
                        {
                            SetRegValue(mapiRoot + @"\" + profile.MailProfileName + @"\13dbb0c8aa05101a9bb000aa002fc45a", "001e6610", profile.OfflineFolderPath, RegistryValueKind.String);
                            _logManager.WriteDebug("using Encoding.Unicode NOT Encoding.ASCII");
                            // Unlike the older branches, the binary value here holds the path as
                            // UTF-16 bytes, two per character; for example, "C:" becomes 43 00 3A
                            // 00.
                            SetRegValue(mapiRoot + @"\" + profile.MailProfileName + @"\13dbb0c8aa05101a9bb000aa002fc45a", "001f6610", Encoding.Unicode.GetBytes(profile.OfflineFolderPath), RegistryValueKind.Binary);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the PRF for versions 8 to 10 by copying a template to a per-profile temp file and
        /// overwriting single INI keys. It returns the temp file path whether or not a template
        /// existed.
        /// </summary>
        [Log]
        protected virtual string BuildPrf(MapiProfile profile)
        {
            // When no network path is configured, GetNetworkPath returns an empty string, and
            // Path.Combine yields the relative "MAPI\ProfileUnity.prf", which File.Exists resolves
            // against the current directory.
            var sourcePrfNetwork = Path.Combine(GetNetworkPath(), @"MAPI\ProfileUnity.prf");
            var sourcePrfLocal = _appPaths.ProfileUnityPrf;
            // For profile "Work" this is "<temp>\MAPI-Work.prf"; BuildPrf_2k3 uses the same name,
            // so either builder replaces a file left by an earlier run.
            var clientPrf = Path.Combine(Path.GetTempPath(), "MAPI-" + profile.MailProfileName + ".prf");
            // The network template wins whenever it exists; the local application template is the
            // fallback.
            var sourcePrf = File.Exists(sourcePrfNetwork) ? sourcePrfNetwork : sourcePrfLocal;

            _logManager.WriteDebug("clientPrf        : " + clientPrf);
            _logManager.WriteDebug("sourcePrfNetwork : " + sourcePrfNetwork);
            _logManager.WriteDebug("sourcePrfLocal   : " + sourcePrfLocal);
            _logManager.WriteDebug("sourcePrf        : " + sourcePrf);
            _logManager.WriteDebug($"clientPrf exists : {File.Exists(clientPrf)}");
            _logManager.WriteDebug($"sourcePrf exists : {File.Exists(sourcePrf)}");

            // The old output file is deleted so that keys absent from the template cannot carry
            // over from a previous run.
            if (File.Exists(clientPrf))
            {
                _logManager.WriteDebug("deleting clientPrf");
                File.Delete(clientPrf);
            }

            if (!Directory.Exists(Path.GetDirectoryName(clientPrf)))
            {
                _logManager.WriteDebug("creating clientPrf dir");
                Directory.CreateDirectory(Path.GetDirectoryName(clientPrf) ?? "");
            }

            // When the chosen template does not exist, nothing is copied, so only the keys written
            // below can reach the output file.
            if (File.Exists(sourcePrf))
            {
                _logManager.WriteDebug("reading sourcePrf");
                var tmpSourcePrf1 = File.ReadAllText(sourcePrf);
                _logManager.WriteDebug("sourcePrf content : \r\n" + tmpSourcePrf1);
                _logManager.WriteDebug("writing sourcePrf content into clientPrf");
                File.WriteAllText(clientPrf, tmpSourcePrf1);
            }

            // set profile values
            WriteProfileString(clientPrf, "General", "ProfileName", profile.MailProfileName);
            WriteProfileString(clientPrf, "General", "DefaultProfile", profile.SetAsDefaultProfile ? "Yes" : "No");

            // remove services if false
            if (!profile.EnablePersonalFolders)
            {
                // Emptying an entry in the Service List section drops that service from the
                // template's list; in this layout personal folders is Service4 and the personal
                // address book is Service5.
                WriteProfileString(clientPrf, "Service List", "Service4", "");
            }
            if (!profile.EnablePersonalAddressBook)
            {
                WriteProfileString(clientPrf, "Service List", "Service5", "");
            }

            // In this layout the Exchange server, mailbox and offline paths all go to Service2.
            WriteProfileString(clientPrf, "Service2", "HomeServer", profile.ExchangeServer);
            WriteProfileString(clientPrf, "Service2", "MailboxName", profile.MailboxName);

            // The offline folder path is written only when offline folders are enabled and the
            // Remote Desktop Services role is absent; otherwise the key is set to an empty string.
            var offlineFolders = profile.EnableOfflineFolders &&
                                 !_computerInfo.IsRemoteDesktopServicesRoleInstalled;
            WriteProfileString(clientPrf, "Service2", "OfflineFolderPath", offlineFolders ? profile.OfflineFolderPath : "");

            WriteProfileString(clientPrf, "Service2", "OfflineAddressBookPath", profile.EnableOfflineAddressBook ? profile.OfflineAddressBookPath : "");
            // The personal folder and address book paths are written even when their services were
            // removed from the list above.
            WriteProfileString(clientPrf, "Service4", "PathToPersonalFolders", profile.PersonalFolderPath);
            WriteProfileString(clientPrf, "Service5", "PathToPersonalAddressBook", profile.PersonalAddressBookPath);

            // The file is read back only for the debug log; this does not change the result.
            if (File.Exists(clientPrf))
            {
                _logManager.WriteDebug("reading clientPrf");
                var tmpClientPrf = File.ReadAllText(clientPrf);
                _logManager.WriteDebug("clientPrf content : \r\n" + tmpClientPrf);
            }

            return clientPrf;
        }

        /// <summary>
        /// Builds the PRF for versions other than 8 to 10 from the 2k3 template, using the same
        /// copy-then-overwrite steps as BuildPrf but a different section layout.
        /// </summary>
        [Log]
        protected virtual string BuildPrf_2k3(MapiProfile profile)
        {
            var sourcePrfNetwork = Path.Combine(GetNetworkPath(), @"MAPI\ProfileUnity-2k3.prf");
            var sourcePrfLocal = _appPaths.ProfileUnity2k3Prf;

            var clientPrf = Path.Combine(Path.GetTempPath(), "MAPI-" + profile.MailProfileName + ".prf");
            var sourcePrf = File.Exists(sourcePrfNetwork) ? sourcePrfNetwork : sourcePrfLocal;

            _logManager.WriteDebug("clientPrf        : " + clientPrf);
            _logManager.WriteDebug("sourcePrfNetwork : " + sourcePrfNetwork);
            _logManager.WriteDebug("sourcePrfLocal   : " + sourcePrfLocal);
            _logManager.WriteDebug("sourcePrf        : " + sourcePrf);
            _logManager.WriteDebug($"clientPrf exists : {File.Exists(clientPrf)}");
            _logManager.WriteDebug($"sourcePrf exists : {File.Exists(sourcePrf)}");

            if (File.Exists(clientPrf))
            {
                _logManager.WriteDebug("deleting clientPrf");
                File.Delete(clientPrf);
            }

            if (!Directory.Exists(Path.GetDirectoryName(clientPrf)))
            {
                _logManager.WriteDebug("creating clientPrf dir");
                Directory.CreateDirectory(Path.GetDirectoryName(clientPrf) ?? "");
            }

            if (File.Exists(sourcePrf))
            {
                _logManager.WriteDebug("reading sourcePrf");
                var tmpSourcePrf1 = File.ReadAllText(sourcePrf);
                _logManager.WriteDebug("sourcePrf content : \r\n" + tmpSourcePrf1);
                _logManager.WriteDebug("writing sourcePrf content into clientPrf");
                File.WriteAllText(clientPrf, tmpSourcePrf1);
            }

            // set profile values
            WriteProfileString(clientPrf, "General", "ProfileName", profile.MailProfileName);
            WriteProfileString(clientPrf, "General", "DefaultProfile", profile.SetAsDefaultProfile ? "Yes" : "No");

            // remove services if false
            if (!profile.EnablePersonalFolders)
            {
                // In this layout personal folders is Service3 and the personal address book is
                // Service4, each one lower than in BuildPrf.
                WriteProfileString(clientPrf, "Service List", "Service3", "");
            }
            if (!profile.EnablePersonalAddressBook)
            {
                WriteProfileString(clientPrf, "Service List", "Service4", "");
            }

            //create the section
            WriteProfileString(clientPrf, "ServiceEGS", "HomeServer", profile.ExchangeServer);
            WriteProfileString(clientPrf, "ServiceEGS", "MailboxName", profile.MailboxName);

            // The Exchange server and mailbox are written to both ServiceEGS and Service1, and
            // only Service1 also receives the offline paths.
            WriteProfileString(clientPrf, "Service1", "HomeServer", profile.ExchangeServer);
            WriteProfileString(clientPrf, "Service1", "MailboxName", profile.MailboxName);

            var offlineFolders = profile.EnableOfflineFolders &&
                                 !_computerInfo.IsRemoteDesktopServicesRoleInstalled;
            WriteProfileString(clientPrf, "Service1", "OfflineFolderPath", offlineFolders ? profile.OfflineFolderPath : "");

            WriteProfileString(clientPrf, "Service1", "OfflineAddressBookPath", profile.EnableOfflineAddressBook ? profile.OfflineAddressBookPath : "");
            WriteProfileString(clientPrf, "Service3", "PathToPersonalFolders", profile.PersonalFolderPath);
            // Unlike the other paths, this one is wrapped in double quotes and stored under the
            // key Path; for example, C:\pab\a.pab is written as "C:\pab\a.pab".
            WriteProfileString(clientPrf, "Service4", "Path", "\"" + profile.PersonalAddressBookPath + "\"");

            if (File.Exists(clientPrf))
            {
                _logManager.WriteDebug("reading clientPrf");
                var tmpClientPrf = File.ReadAllText(clientPrf);
                _logManager.WriteDebug("clientPrf content : \r\n" + tmpClientPrf);
            }
            return clientPrf;
        }

        /// <summary>
        /// Reorders arguments for IIniParser.Write, which takes key and value before section; every
        /// PRF edit in this class goes through it.
        /// </summary>
        private void WriteProfileString(string fileName, string section,
                                                        string key, string value)
        {
            _iniParser.Write(fileName, key, value, section);
        }

        private string StartDirectory()
        {
            var psi = new ProcessStartInfo();
            /* Startup directory for the new process
            This property has the same value as ProcessStartInfo.WorkingDirectory. */
            return psi.WorkingDirectory;
        }

        /// <summary>
        /// Returns the NetPath value from the settings key named by _settingsManager.ScriptName, or
        /// an empty string when that key is absent.
        /// </summary>
        [Log]
        protected virtual string GetNetworkPath()
        {
            var path = string.Empty;
            if (RegHasKey(@"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity\" + _settingsManager.ScriptName))
            {
                path = GetRegValue(@"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity\" + _settingsManager.ScriptName, "NetPath");
            }
            _logManager.WriteDebug("GetNetworkPath : " + path);
            return path;
        }


        /// <summary>
        /// Starts Outlook through late-bound COM and opens the MAPI namespace and a default folder,
        /// right after the registry changes. Any failure is logged as warnings and not rethrown.
        /// </summary>
        [Log]
        protected virtual void StartOutlook()
        {
            try
            {
                _logManager.WriteDebug("getting Outlook.Application");
                // Type.GetTypeFromProgID returns null for an unregistered ProgID, so
                // CreateInstance then throws and control reaches the catch block.
                var type = Type.GetTypeFromProgID("Outlook.Application");

                _logManager.WriteDebug("creating instance");
                var comObject = Activator.CreateInstance(type);

                _logManager.WriteDebug("invoking GetNameSpace");
                // InvokeMember with BindingFlags.InvokeMethod calls the member by name on the COM
                // object, here GetNameSpace with the argument "MAPI".
                var nsObject = type.InvokeMember("GetNameSpace", BindingFlags.InvokeMethod, null, comObject, new object[] { "MAPI" });

                _logManager.WriteDebug("retrieving namespace type");
                var nsType = nsObject.GetType();

                _logManager.WriteDebug("invoking GetDefaultFolder");
                // The argument 6 is passed as given to GetDefaultFolder, and the returned folder
                // is not kept.
                nsType.InvokeMember("GetDefaultFolder", BindingFlags.InvokeMethod, null, nsObject, new object[] { 6 });
                _logManager.WriteDebug("done");
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("error invoking outlook com");
                _logManager.WriteWarning(e);
                _logManager.WriteWarning("exception : " + e.GetType().Name + " " + e.Message);
                // The inner exception is logged on its own, because reflection invocation wraps
                // errors thrown by the invoked member in a TargetInvocationException.
                _logManager.WriteWarning("inner exception : " + (e.InnerException?.GetType().Name) + " " + e.InnerException?.Message);
            }
        }

        /// <summary>
        /// These virtual registry wrappers log each operation at debug level and always use
        /// RegistryView.Default; every registry access in ProcessLogon and CreateMapiProfile after
        /// the first two reads goes through them.
        /// </summary>
        protected virtual void SetRegValue(string key, string valueName, object value, RegistryValueKind registryValueKind)
        {
            // Interpolation formats the value with ToString, so a byte array appears in the log as
            // its type name, not its contents.
            _logManager.WriteDebug($"SetRegValue '{key}' '{valueName}' '{value}' '{registryValueKind}'");
            _regManager.SetValue(key, valueName, value, registryValueKind, RegistryView.Default);
        }

        protected virtual string GetRegValue(string key, string valueName)
        {
            _logManager.WriteDebug("GetRegValue '" + key + "' '" + valueName + "'");
            var value = _regManager.GetValue(key, valueName, RegistryView.Default);
            return value;
        }

        protected virtual void DeleteRegValue(string key, string valueName)
        {
            _logManager.WriteDebug("DeleteRegValue '" + key + "' '" + valueName + "'");
            _regManager.DeleteValue(key, valueName, RegistryView.Default);
        }

        protected virtual void DeleteRegKey(string key)
        {
            _logManager.WriteDebug("DeleteRegKey '" + key + "'");
            // Removes the key together with all its subkeys, which is how one call deletes a whole
            // profile or the entire profile root.
            _regManager.DeleteSubKeyTree(key, RegistryView.Default);
        }

        protected virtual void CreateRegKey(string key)
        {
            _logManager.WriteDebug("CreateSubKey '" + key + "'");
            _regManager.CreateSubKey(key, RegistryView.Default);
        }

        /// <summary>
        /// Returns the manager's result unchanged, including null; a null result is logged as an
        /// empty list.
        /// </summary>
        protected virtual string[] GetRegSubKeys(string key)
        {
            var subKeys = _regManager.GetSubKeys(key, RegistryView.Default);
            _logManager.WriteDebug("GetSubKeys '" + key + "' : '" + (subKeys == null ? "" : string.Join(",", subKeys)) + "'");
            return subKeys;
        }

        /// <summary>
        /// Used both to skip creation when a profile with the same name exists and to decide
        /// whether the per-script network path is read.
        /// </summary>
        protected virtual bool RegHasKey(string key)
        {
            var hasKey = _regManager.HasKey(key, RegistryView.Default);
            _logManager.WriteDebug($"RegHasKey '{key}' : '{hasKey}'");
            return hasKey;
        }
    }
}
