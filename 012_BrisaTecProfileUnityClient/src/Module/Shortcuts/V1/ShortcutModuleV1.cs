/*
 * Applies configured shortcut rules at user logon. Each rule whose filter passes, and whose timing
 * (logon or post-logon) matches the current phase, either pins or unpins an item on the Start
 * Menu, taskbar or Quick Access, or creates or deletes a .lnk or .url file in a user or all-users
 * folder. Logon and PostLogon both rewrite each rule's ProcessActionPostLogin flag by OS version
 * first. They then call the list Process, which orders the rules and hands each one to the
 * per-rule Process inside the module error handler. Links created here carry the Marker
 * description, which DeleteAllProULnks later matches to find them. ParseTarget also writes the
 * expanded target back into the rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Module = BrisaTec.ProfileUnity.Client.Model.Module;

using IWshRuntimeLibrary;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Text;
using System.Runtime.InteropServices;
using Path = System.IO.Path;
using static BrisaTec.ProfileUnity.Client.Module.Shortcuts.V1.ShortcutModuleV1.Win32Native;

using ShortcutPinnedItemLocationType = BrisaTec.ProfileUnity.Client.Common.Model.ShortcutPinnedItemLocationType;
using ActionType = BrisaTec.ProfileUnity.Client.Common.Model.ActionType;

namespace BrisaTec.ProfileUnity.Client.Module.Shortcuts.V1 {
    
    /// <summary>
    /// Entry point for the shortcut module; it holds no mutable state of its own, and all rule data
    /// comes in through the shortcut lists passed to Logon and PostLogon.
    /// </summary>
    internal class ShortcutModuleV1 : IShortcutModuleV1 {

        /// <summary>
        /// Collaborators injected through the constructor and never reassigned afterwards.
        /// </summary>
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        private readonly IShortcutExe _shortcutExe;
        /// <summary>
        /// Used only by DeleteAllProULnks, which collects .lnk paths into one shared list through
        /// it.
        /// </summary>
        private readonly IFilesystemSearch _safeFilesystemSearch;
        private readonly IPinnerExe _pinnerExe;
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Thin P/Invoke wrapper that GetLocation uses for the network-places and all-users
        /// folders.
        /// </summary>
        internal static class Win32Native{

            [DllImport("shell32.dll", EntryPoint = "SHGetFolderPath")]
            public static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] StringBuilder pszPath);

            /// <summary>
            /// The 260-character buffer is the classic MAX_PATH size. The returned HRESULT is not
            /// checked: if nothing is written the builder stays empty, and GetLocation then treats
            /// the empty string as "not found".
            /// </summary>
            public static string GetSpecialFolder(SpecialFolderCSIDL folder)
            {
                StringBuilder outPath = new StringBuilder(260);
                SHGetFolderPath(IntPtr.Zero, (int)folder, IntPtr.Zero, 0, outPath);
                return outPath.ToString();
            }

            /// <summary>
            /// Shell CSIDL constants passed as nFolder; this file uses only NETHOOD,
            /// COMMON_DESKTOPDIRECTORY and COMMON_STARTMENU.
            /// </summary>
            public enum SpecialFolderCSIDL : int
            {
                CSIDL_DESKTOP = 0,
                CSIDL_INTERNET = 1,
                CSIDL_PROGRAMS = 2,
                CSIDL_CONTROLS = 3,
                CSIDL_PRINTERS = 4,
                CSIDL_PERSONAL = 5,
                CSIDL_FAVORITES = 6,
                CSIDL_STARTUP = 7,
                CSIDL_RECENT = 8,
                CSIDL_SENDTO = 9,
                CSIDL_BITBUCKET = 10,
                CSIDL_STARTMENU = 11,
                CSIDL_DESKTOPDIRECTORY = 16,
                CSIDL_DRIVES = 17,
                CSIDL_NETWORK = 18,
                CSIDL_NETHOOD = 19,
                CSIDL_FONTS = 20,
                CSIDL_TEMPLATES = 21,
                CSIDL_COMMON_STARTMENU = 22,
                CSIDL_COMMON_PROGRAMS = 23,
                CSIDL_COMMON_STARTUP = 24,
                CSIDL_COMMON_DESKTOPDIRECTORY = 25,
                CSIDL_APPDATA = 26,
                CSIDL_PRINTHOOD = 27,
                CSIDL_LOCAL_APPDATA = 28,
                CSIDL_ALTSTARTUP = 29,
                CSIDL_COMMON_ALTSTARTUP = 30,
                CSIDL_COMMON_FAVORITES = 31,
                CSIDL_INTERNET_CACHE = 32,
                CSIDL_COOKIES = 33,
                CSIDL_HISTORY = 34,
                CSIDL_COMMON_APPDATA = 35,
                CSIDL_WINDOWS = 36,
                CSIDL_SYSTEM = 37,
                CSIDL_PROGRAM_FILES = 38,
                CSIDL_MYPICTURES = 39,
                CSIDL_PROFILE = 40,
                CSIDL_SYSTEMX86 = 41,
                CSIDL_PROGRAM_FILESX86 = 42,
                CSIDL_PROGRAM_FILES_COMMON = 43,
                CSIDL_PROGRAM_FILES_COMMONX86 = 44,
                CSIDL_COMMON_TEMPLATES = 45,
                CSIDL_COMMON_DOCUMENTS = 46,
                CSIDL_COMMON_ADMINTOOLS = 47,
                CSIDL_ADMINTOOLS = 48,
                CSIDL_CONNECTIONS = 49,
                CSIDL_CDBURN_AREA = 0x3b
            }
        }

        /// <summary>
        /// Only stores the dependencies; no argument is checked for null here.
        /// </summary>
        public ShortcutModuleV1(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
                                IPostFlightManager postFlightManager, IComputerInfo computerInfo, 
                                ICommandLineManager commandLineManager, IShortcutExe shortcutExe, 
                                IFilesystemSearch safeFilesystemSearch, IPinnerExe pinnerExe, ISettingsManager settingsManager) {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _postFlightManager = postFlightManager;
            _computerInfo = computerInfo;
            _commandLineManager = commandLineManager;
            _shortcutExe = shortcutExe;
            _safeFilesystemSearch = safeFilesystemSearch;
            _pinnerExe = pinnerExe;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Written as the Description of every shell .lnk that CreateShortcut makes here, and
        /// compared for exact equality in DeleteAllProULnks. Changing this text means links written
        /// with the old text are no longer found by DeleteAllProU.
        /// </summary>
        private static readonly string Marker = "Created by ProfileUnity™ Shortcut Module";

        /// <summary>
        /// The order matters: OverridePinningBehavior must run first because it rewrites
        /// ProcessActionPostLogin, which both the processing pass and the post-flight registration
        /// below read.
        /// </summary>
        public virtual void Logon(IList<Client.Common.Model.Shortcut> shortcuts, string ini) {
            _moduleErrorHandler.Handle(Model.Module.Shortcuts, () => {

                OverridePinningBehavior(shortcuts);

                if (ShouldLogonBePerformed(shortcuts)) {
                    Process(shortcuts, false);
                }

                // Registration does not depend on any filter. On OSes where the override flags
                // every rule, a non-empty list always schedules a run-once post-flight, while
                // Process itself then skips every rule during logon.
                if (shortcuts.Any(x => x.ProcessActionPostLogin)) {
                    _postFlightManager.Add(Model.Module.Shortcuts, PostFlightTiming.RunOnce, true, ini);
                }
            });
        }

        /// <summary>
        /// Applies the same OS-based override as Logon before any flag is read, so both phases
        /// agree on which rules belong to post-logon.
        /// </summary>
        public virtual void PostLogon(IList<Client.Common.Model.Shortcut> shortcuts) {
            _moduleErrorHandler.Handle(Model.Module.Shortcuts, () => {

                OverridePinningBehavior(shortcuts);

                // Postflights usually want to wait awhile for things to actually have happened
                // Non-postfhilght versions can wait too
                _logManager.WriteDebug(string.Format("sleeping for {0}s before doing shortcut post flight work", _settingsManager.ShortcutPostFlightWaitMs / 1000));
                // The log line uses integer division, so 15000 ms is logged as 15s and 1500 ms as
                // 1s; the sleep itself uses the full millisecond value.
                Thread.Sleep(_settingsManager.ShortcutPostFlightWaitMs);
                _logManager.WriteDebug("done sleeping before doing shortcut post flight work");

                if (ShouldPostLogonBePerformed(shortcuts)) {
                    Process(shortcuts, true);
                }
            });
        }

        /// <summary>
        /// A cheap pre-check only; the per-rule Process evaluates each filter again before acting.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<Client.Common.Model.Shortcut> shortcuts) {
            return shortcuts.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        /// Requires the filter and the post-login flag on the same rule; a list with one passing
        /// logon rule and one failing post-login rule gives false.
        /// </summary>
        private bool ShouldPostLogonBePerformed(IEnumerable<Client.Common.Model.Shortcut> shortcuts) {
            return shortcuts.Any(x => _filterModule.Process(x.Filter) && x.ProcessActionPostLogin);
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void Process(IList<Client.Common.Model.Shortcut> shortcuts, bool postLogon) {
            _logManager.WriteInfo("ShortcutModule.ProcessLogon start");

            // Rules are ordered by Type, then by PinnedLocation descending, so the enum order of
            // those types decides which kinds of rule run first. ToList takes a snapshot before
            // the loop starts.
            foreach (Client.Common.Model.Shortcut shortcut in shortcuts.OrderBy(x => x.Type).ThenByDescending(x=>x.PinnedLocation).ToList()) {

                _logManager.WriteInfo("Procesing Shortcut:");
                _logManager.WriteDebug("   " + shortcut.Type.ToString() + " " + (shortcut.Type == ShortcutType.PinnedItem ? shortcut.PinnedLocation.ToString() : shortcut.Location.ToString()));


                Client.Common.Model.Shortcut shortcut1 = shortcut;
                // Each rule gets its own Handle call, nested inside the outer one in Logon or
                // PostLogon, instead of relying only on the outer wrapper.
                _moduleErrorHandler.Handle(Model.Module.Shortcuts, () => {
                    Process(shortcut1, postLogon);
                });
            }
            _logManager.WriteInfo("ShortcutModule.ProcessLogon end");
        }


        [Log]
        protected virtual void Process(Client.Common.Model.Shortcut shortcut, bool postLogon) {

            // A rule runs only in its own phase. For example, during Logon (postLogon false) a
            // rule flagged post-login returns at the second check and is handled only by
            // PostLogon.
            if (!_filterModule.Process(shortcut.Filter)) {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }
            if (shortcut.ProcessActionPostLogin != postLogon) {
                _logManager.WriteDebug("ProcessActionPostLogin == " + shortcut.ProcessActionPostLogin.ToString()
                    + ", postFlight == " + postLogon.ToString()
                    + " will not process now");
                return;
            }

            _logManager.WriteDebug(shortcut);

            // PinnedItem rules go to the pinning path; every other type is treated as a file-based
            // link.
            if (shortcut.Type == ShortcutType.PinnedItem) {
                ProcessPinnedItem(shortcut);
            } else {
                ProcessNotPinnedItem(shortcut);
            }
        }

        [Log]
        protected virtual  void ProcessPinnedItem(Client.Common.Model.Shortcut shortcut) {

            if (shortcut.Target == null) {
                _logManager.WriteWarning("shortcut.Target == null, will not process");
                return;
            }

            string parsedTarget, parsedArguments;
            // ParseTarget strips surrounding quotes and splits off inline arguments, so
            // parsedTarget is the bare path tested below.
            ParseTarget(shortcut, out parsedTarget, out parsedArguments);

            // Quotes are removed before expansion so that a quoted working folder such as
            // "%USERPROFILE%\Work" becomes a plain path.
            string expandedStartIn = Environment.ExpandEnvironmentVariables(shortcut.StartIn.Replace("\"", ""));

            // Only Create counts as pinning; Delete, DeleteAll and DeleteAllProU all reach
            // PinUnpin with isPinned false.
            bool isPinned = shortcut.Action == Client.Common.Model.ActionType.Create;
            bool isStartMenu = shortcut.PinnedLocation == Client.Common.Model.ShortcutPinnedItemLocationType.StartMenu;

            _logManager.WriteDebug("Target: " + (parsedTarget));

            // Quick Access is settled here and the method returns before any existence test;
            // actions other than Create and Delete do nothing.
            if (shortcut.PinnedLocation == ShortcutPinnedItemLocationType.QuickAccess) {
                switch (shortcut.Action) {
                    case Client.Common.Model.ActionType.Create:
                        _logManager.WriteDebug("Pinning Quick Access");
                        // The folder icon is written through desktop.ini before the folder is
                        // pinned.
                        if (!string.IsNullOrEmpty(shortcut.Icon) && !string.IsNullOrEmpty(shortcut.IconIndex.ToString())) {
                            ChangeFolderIcon(parsedTarget, shortcut.Icon, shortcut.IconIndex.ToString());
                        }
                        AddFolderToQuickAccess(parsedTarget);
                        break;
                    case Client.Common.Model.ActionType.Delete:
                        _logManager.WriteDebug("Unpinning Quick Access");
                        RemoveFolderFromQuickAccess(parsedTarget);
                        break;
                }
                return;
            }


            // should work for... our Shortguid for windows ten, "modern apps (which may not end in exe"
            // store, settings
            if (!File.Exists(parsedTarget) && !Directory.Exists(parsedTarget) && !parsedTarget.EndsWith(".exe")) {
                switch (shortcut.Action) {
                    case Client.Common.Model.ActionType.Create:
                        _logManager.WriteDebug("Pinning Modern App");
                        _pinnerExe.Pin(parsedTarget, true, isStartMenu ? PinLocation.StartMenu : PinLocation.TaskBar, true, PinnerWaitAfterwardsInMs);
                        break;
                    case Client.Common.Model.ActionType.Delete:
                        _logManager.WriteDebug("Unpinning Modern App");
                        _pinnerExe.Pin(parsedTarget, false, isStartMenu ? PinLocation.StartMenu : PinLocation.TaskBar, true, PinnerWaitAfterwardsInMs);
                        break;
                    case Client.Common.Model.ActionType.DeleteAll:
                        _logManager.WriteDebug("Unpinning All Modern Apps");
                        // DeleteAll unpins every entry that PinTaskUtils.ParseStartLayout returns,
                        // each from the one location chosen by isStartMenu.
                        PinTaskUtils.ParseStartLayout(_logManager, _commandLineManager).ForEach(x => {
                            _pinnerExe.Pin(x, false, isStartMenu ? PinLocation.StartMenu : PinLocation.TaskBar, true, PinnerWaitAfterwardsInMs);
                        });
                        break;
                    case Client.Common.Model.ActionType.DeleteAllProU:
                        // DeleteAllProU is only logged in this branch and in the quick-access
                        // switch. In the PinUnpin path below it still reaches PinUnpin as an
                        // unpin.
                        _logManager.WriteWarning("unexpected actiontype.DeleteAllProU in ProcessPinnedItem, shouldnt get here");
                        break;
                }
                return;
            }

            // lets keep pinning apps plus assume if NOT folder then probably file/other stuff

            string startMenu = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs";
            string taskBarPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar";

            string finalPath = string.Empty;
            if (isStartMenu) {
                // A separate subfolder per location, so that a placeholder link never collides
                // with an existing link of the same name.
                finalPath = Path.Combine(startMenu, "ProfileUnity Pinned Items\\Start Menu");  // New Folder to Avoid "Overwrite" / File exists issue in Shortcut Creation 
            } else {
                finalPath = Path.Combine(startMenu, "ProfileUnity Pinned Items\\TaskBar");
            }

            // The default link name comes from the target's file name. For example,
            // "C:\Tools\app.exe" gives "app.lnk", while a rule Name of "My App" gives "My App.lnk"
            // in all three paths.
            string currentDefaultLink = Path.GetFileNameWithoutExtension(Path.GetFileName(parsedTarget)) + ".lnk";

            string placeHolderLink = finalPath + "\\" + (string.IsNullOrEmpty(shortcut.Name) ? currentDefaultLink : shortcut.Name + ".lnk");
            string startMenuLink = startMenu + "\\" + (string.IsNullOrEmpty(shortcut.Name) ? currentDefaultLink : shortcut.Name + ".lnk");
            string taskBarLink = taskBarPath + "\\" + (string.IsNullOrEmpty(shortcut.Name) ? currentDefaultLink : shortcut.Name + ".lnk");

            // Any value other than Maximized or Minimized maps to Normal.
            ProcessWindowStyle windowStyle =
                    shortcut.WindowStyle == ShortcutWindowStyleType.Maximized ? ProcessWindowStyle.Maximized :
                    shortcut.WindowStyle == ShortcutWindowStyleType.Minimized ? ProcessWindowStyle.Minimized :
                    shortcut.WindowStyle == ShortcutWindowStyleType.Normal ? ProcessWindowStyle.Normal : ProcessWindowStyle.Normal;

            // Called for every action on this path, Create included; the flags decide whether it
            // pins or unpins.
            _shortcutExe.PinUnpin(parsedTarget, parsedArguments, shortcut.Name, expandedStartIn,
                isPinned, isStartMenu, windowStyle, shortcut.Icon, shortcut.IconIndex);


            // Only Delete cleans up files. A Start Menu delete removes the Programs-root link, the
            // User Pinned\StartMenu link and the placeholder; a taskbar delete removes the User
            // Pinned\TaskBar link and the placeholder.
            if (shortcut.Action == Client.Common.Model.ActionType.Delete) {
                if (isStartMenu) {
                    if (File.Exists(startMenuLink)) File.Delete(startMenuLink);  // Cleanup Link in Start Menu Root as well
                    string userTaskBarLink = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\StartMenu" + "\\" + (string.IsNullOrEmpty(shortcut.Name) ? currentDefaultLink : shortcut.Name + ".lnk");
                    if (File.Exists(userTaskBarLink)) PinTaskUtils.DeleteFile(userTaskBarLink);  // Cleanup Literal Start Menu as well

                    if (File.Exists(placeHolderLink)) File.Delete(placeHolderLink); // Cleanup ProfileUnity Placeholder
                } else {
                    if (File.Exists(taskBarLink)) File.Delete(taskBarLink);
                    if (File.Exists(placeHolderLink)) File.Delete(placeHolderLink);
                }
                return;
            }
        }

        /// <summary>
        /// Opens an existing .lnk through Windows Script Host only to read it; nothing is saved, so
        /// the file is left unchanged.
        /// </summary>
        internal static string GetShortcutTarget(string lnkPath) {
            var shell = (IWshShell) new WshShell();
            string shortcutAddress = lnkPath;
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
            return shortcut.TargetPath;
        }


        /// <summary>
        /// Splits a rule's target into a path and arguments. Both outputs are null when the rule is
        /// null or Target is empty. As a side effect, shortcut.Target is overwritten with its
        /// environment-expanded form, so later callers see the expanded text.
        /// </summary>
        internal static void ParseTarget(Client.Common.Model.Shortcut shortcut, out string outTarget, out string outArguments) {

            outTarget = null;
            outArguments = null;

            if (shortcut == null) { return; }

            // must start with something...
            if (string.IsNullOrEmpty(shortcut.Target)) {
                return;
            }


            // The expanded value is stored back into the rule, and the quote search below works on
            // this untrimmed, expanded string.
            shortcut.Target = Environment.ExpandEnvironmentVariables(shortcut.Target);

            //get whats before the first space. 
            outTarget = shortcut.Target.Trim();

            // Quotes are stripped only when they wrap the whole value: "\"C:\a b\x.exe\"" becomes
            // C:\a b\x.exe, but "\"C:\x.exe\" -v" is left as it is here.
            if (outTarget.StartsWith("\"") && outTarget.EndsWith("\"")) {
                outTarget = outTarget.TrimStart('\"').TrimEnd('\"');
            }

            // A whitespace-only Arguments value becomes "" but still counts as present in the
            // check below, so the target is then not split.
            outArguments = shortcut.Arguments == null ? null : shortcut.Arguments.Trim();

            // expectation is that if you pass args, itll be a valid executable thats just path plus args and wasnt suciked in the target
            // we have an argument, lets assume target is a valid exectuable and move on
            if (!string.IsNullOrEmpty(shortcut.Arguments)) {
                return;
            }

            // special case for when someone just sucked it all into the "target"
            // example "1 2 3"

            if (shortcut.Target.Contains("\"")) {
                // Example: Target "\"C:\a b\x.exe\" -v" with no Arguments gives firstIndex 0 and
                // secondIndex 13, so outTarget is C:\a b\x.exe and outArguments is "-v". An
                // unquoted target such as "C:\x.exe -v" is never split on spaces and stays whole.
                int firstIndex = shortcut.Target.IndexOf('\"');
                int secondIndex = firstIndex < shortcut.Target.Length ? shortcut.Target.IndexOf('\"', firstIndex+1) : -1;
                //closing quote wont exist...
                if (secondIndex == -1) {
                    // With an unbalanced quote, outTarget keeps the whole trimmed string from
                    // above.
                    return;
                }

                //ok we have a starting quote and a closing quote
                //get the "target"
                outTarget = shortcut.Target.Substring(firstIndex+1, secondIndex-firstIndex-1);

                //no args
                if (secondIndex + 1 == shortcut.Target.Length) {
                    // A closing quote at the very end means no arguments, and outArguments keeps
                    // its earlier value (null or trimmed Arguments).
                    return;
                }

                //ok we have args to parse through
                outArguments = shortcut.Target.Substring(secondIndex + 1).Trim();
            }

            //custom script instead of executable, always assume first quoted thing is the path
        }



        [Log]
        protected virtual void ProcessNotPinnedItem(Client.Common.Model.Shortcut shortcut) {

            if (shortcut.Target == null) {
                _logManager.WriteWarning("shortcut.Target == null, will not process");
                return;
            }

            string location = string.Empty;
            // GetLocation throws when a folder can't be resolved, so it runs through Retry.Action.
            // If location is still empty afterwards, the Directory.Exists check below stops
            // processing.
            Retry.Action(_logManager, 10, 1000, true, () => { location = GetLocation(shortcut.Location); });
            bool locationExists = Directory.Exists(location);
            _logManager.WriteDebug("location       : " + location);
            _logManager.WriteDebug("location null  : " + (location == null).ToString());
            _logManager.WriteDebug("location \"\"  : " + (location == "").ToString());

            _logManager.WriteDebug("locationExists : " + locationExists.ToString());
            // A missing folder only logs a warning and returns; it is not reported as an error.
            if (!locationExists) {
                _logManager.WriteWarning("location does not exist, will not process... should your task be running in post flight mode?");
                return;
            }


            // ShellShortcut maps to .lnk and every other type to .url. For example, Desktop plus
            // Name "Mail" gives "...\Desktop\Mail.lnk".
            string fileExt = shortcut.Type == ShortcutType.ShellShortcut ? ".lnk" : ".url";
            string file = Path.Combine(location, shortcut.Name + fileExt);
            bool fileExists = File.Exists(file);
            bool folderExists = File.Exists(file);
            string target = "";
            string arguments = "";
            // Targets are parsed again here, so a quoted target with inline arguments is split
            // before the link is written.
            ParseTarget(shortcut, out target, out arguments);
            bool targetFileExists = File.Exists(target);
            bool targetFolderExists = Directory.Exists(target);

            _logManager.WriteDebug("fileExt        : " + fileExt);
            _logManager.WriteDebug("file           : " + file);
            _logManager.WriteDebug("fileExists     : " + fileExists.ToString());
            _logManager.WriteDebug("folderExists   : " + folderExists.ToString());
            _logManager.WriteDebug("target         : " + target);
            _logManager.WriteDebug("arguments      : " + arguments);

            _logManager.WriteDebug("targetFileExists   : " + targetFileExists.ToString());
            _logManager.WriteDebug("targetFolderExists : " + targetFolderExists.ToString());

            // Each case returns directly; an action that matches no case leaves the file system
            // untouched.
            switch (shortcut.Action) {
                case ActionType.Create:

                    // With Overwrite set, an existing file is deleted and then recreated. Without
                    // it, an existing file is left alone and nothing is written.
                    if (shortcut.Overwrite && fileExists) {
                        _logManager.WriteDebug("deleting file");
                        PinTaskUtils.DeleteFile(file);
                    }
                    if (!fileExists || shortcut.Overwrite) {
                        _logManager.WriteDebug("creating file");

                        // Only shell shortcuts get the Marker description; web links are created
                        // without it, and DeleteAllProULnks searches only *.lnk files.
                        if (shortcut.Type == ShortcutType.ShellShortcut) {
                            PinTaskUtils.CreateShortcut(target, arguments, file, shortcut.StartIn, 
                                shortcut.Icon, Marker, shortcut.IconIndex, shortcut.WindowStyle, _logManager);

                        } else if (shortcut.Type == ShortcutType.WebLink) {

                            _logManager.WriteDebug("Creating WebLink");
                            _logManager.WriteDebug("Weblink Icon= " + shortcut.Icon);

                            PinTaskUtils.CreateWeblink(file, target, shortcut.Icon, shortcut.IconIndex);

                            
                        }
                    }
                    return;
                case ActionType.Delete:
                    if (fileExists) {
                        _logManager.WriteDebug("deleting file");
                        PinTaskUtils.DeleteFile(file);
                    }
                    return;
                // Deletion is limited to this rule's folder and extension; rule names are ignored.
                case ActionType.DeleteAll:

                    PinTaskUtils.DeleteAllFiles(location, fileExt);
                    return;
                // Ignores this rule's folder and name and sweeps every known folder for links
                // bearing Marker.
                case ActionType.DeleteAllProU:
                    DeleteAllProULnks();
                    return;
            }
        }



        /// <summary>
        /// The folder is resolved again on every call instead of cached. Unknown enum values and
        /// empty results both end in an exception.
        /// </summary>
        protected string GetLocation(ShortcutLocationType shortcutLocationType) {
            string result = string.Empty;
            // We should always grab the needed data again, just in case that it changed during the session (like a mapped drive does)
            switch (shortcutLocationType) {

                case ShortcutLocationType.UserDesktop:
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    break;
                case ShortcutLocationType.UserFavorites:
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                    break;
                case ShortcutLocationType.UserStartMenu:
                    result = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                    break;
                case ShortcutLocationType.UserProgramsGroup:
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    break;
                case ShortcutLocationType.UserStartupGroup:
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    break;
                case ShortcutLocationType.UserSendTo:
                    result = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
                    break;
                case ShortcutLocationType.UserQuickLaunchBar:
                    result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch");
                    break;
                case ShortcutLocationType.UserLinks:
                    // The literal form is expanded at the end, so on a typical profile it becomes
                    // "C:\Users\name\Links".
                    result = @"%USERPROFILE%\Links";
                    break;
                case ShortcutLocationType.UserNetworkPlaces:
                    result = Win32Native.GetSpecialFolder(SpecialFolderCSIDL.CSIDL_NETHOOD);
                    break;
                case ShortcutLocationType.AllUsersDesktop:
                    result = Win32Native.GetSpecialFolder(SpecialFolderCSIDL.CSIDL_COMMON_DESKTOPDIRECTORY);
                    break;
                case ShortcutLocationType.AllUsersStartMenu:
                    result = Win32Native.GetSpecialFolder(SpecialFolderCSIDL.CSIDL_COMMON_STARTMENU);
                    break;
            }

            if (string.IsNullOrEmpty(result)) {
                throw new Exception("ShortcutModule.GetLocation " + shortcutLocationType.ToString() + " not found");
            }

            // Expansion is harmless for paths without % markers and is needed only for the
            // UserLinks value.
            result = Environment.ExpandEnvironmentVariables(result);

            return result;
        }        

        // Force to true for Win 11 project (oscode 14)
        private void OverridePinningBehavior(IList<Client.Common.Model.Shortcut> shortcuts) {

            if (_computerInfo.OsVersion == OsVersion.Win2022 || 
                _computerInfo.OsVersion == OsVersion.Win10 ||
                _computerInfo.OsVersion == OsVersion.Win10) {
                foreach (var shortcut in shortcuts) {
                    shortcut.ProcessActionPostLogin = true;
                }
            }
            else {

                foreach (var shortcut in shortcuts) {
                    if (shortcut.Type == ShortcutType.PinnedItem && shortcut.PinnedLocation == ShortcutPinnedItemLocationType.StartMenu) {
                        _logManager.WriteDebug("forcing a shortcut to not be postflight (on win10/2016 pins to start will not be processed postflight cause it seems to cause some kind of stuttering bug with extra pinnings occuring)");
                        shortcut.ProcessActionPostLogin = false;
                    }
                }

            }
        }

        [Log]
        protected virtual void DeleteAllProULnks() {

            var folders = new List<string> {
                GetLocation(ShortcutLocationType.UserDesktop),
                GetLocation(ShortcutLocationType.UserFavorites),
                GetLocation(ShortcutLocationType.UserStartMenu),
                GetLocation(ShortcutLocationType.UserProgramsGroup),
                GetLocation(ShortcutLocationType.UserStartupGroup),
                GetLocation(ShortcutLocationType.UserSendTo),
                GetLocation(ShortcutLocationType.UserQuickLaunchBar),
                GetLocation(ShortcutLocationType.UserLinks),
                GetLocation(ShortcutLocationType.AllUsersDesktop),
                GetLocation(ShortcutLocationType.AllUsersStartMenu)
            };

            // The network-places folder is searched only at top level, while the other folders are
            // searched recursively.
            var networkFolders = new List<string>() {
                GetLocation(ShortcutLocationType.UserNetworkPlaces)
            };

            var lnks = new List<string>();

            // All searches append into the same lnks list.
            folders.ForEach(path => _safeFilesystemSearch.GetFiles(path, "*.lnk", SearchOption.AllDirectories, lnks));
            networkFolders.ForEach(path => _safeFilesystemSearch.GetFiles(path, "*.lnk", SearchOption.TopDirectoryOnly, lnks));

            // Distinct compares paths exactly and case-sensitively. It mainly removes links found
            // twice, because Programs normally sits under Start Menu and both are searched
            // recursively.
            lnks = lnks.Distinct().ToList();

            // GetDescription returns null for missing or unreadable files, and null never equals
            // Marker, so those links are skipped.
            lnks = lnks.Where(lnk => GetDescription(lnk) == Marker).ToList();

            
            foreach (string lnk in lnks) {
                _logManager.WriteDebug("unpinning and removing '" + lnk + "'");
                // Unpinning and deletion have separate try blocks, so a failed unpin is logged and
                // the file is still deleted.
                try {
                    _shortcutExe.UnpinAll(lnk);
                } catch (Exception ex) {
                    _logManager.WriteWarning("error unpinning lnk " + ex.GetType().Name + " " + ex.Message);
                }

                try {
                    if (File.Exists(lnk)) {
                        File.Delete(lnk);
                    }
                } catch (Exception ex) {
                    _logManager.WriteWarning("error deleting lnk " + ex.GetType().Name + " " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the link's Description, or null when the file is missing or opening it throws
        /// for any reason.
        /// </summary>
        internal static string GetDescription(string lnk) {

            if (!File.Exists(lnk)) {
                return null; 
            }

            // Might be locked
            try {

                var shell = (IWshShell)new WshShell();
                string shortcutAddress = lnk;
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
                return shortcut.Description;

            } catch {

                return null;

            }

        }

        /// <summary>
        /// Runs a PowerShell script that replaces the folder's desktop.ini with a single
        /// IconResource entry, discarding any other settings in an existing file. It then marks
        /// desktop.ini Hidden, System, Archive and the folder ReadOnly, because Explorer reads
        /// desktop.ini only for folders with the ReadOnly or System attribute.
        /// </summary>
        private void ChangeFolderIcon(string folder, string iconPath, string iconIndex) {

            using (Runspace runSpace = RunspaceFactory.CreateRunspace()) {
                runSpace.Open();
                PowerShell powerShell = PowerShell.Create();
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("param($TargetDirectory, $IconPath, $IconIndex)");
                sb.AppendLine("$DesktopIni = @\"");
                sb.AppendLine("[.ShellClassInfo]");
                // With IconPath C:\icons\a.ico and IconIndex 3, this line becomes "IconResource =
                // C:\icons\a.ico,3".
                sb.AppendLine("IconResource = $($IconPath),$($IconIndex)");
                sb.AppendLine("\"@");
                // Attributes are reset to Normal before removing or writing files, so that the
                // Hidden/System desktop.ini and the ReadOnly folder can be changed.
                sb.AppendLine("If(Test-Path \"$($TargetDirectory)\\desktop.ini\")  {");
                sb.AppendLine("(Get-Item \"$($TargetDirectory)\\desktop.ini\" -Force).Attributes = 'Normal'");
                sb.AppendLine("Remove-Item –path \"$($TargetDirectory)\\desktop.ini\"");
                sb.AppendLine("(Get-Item $TargetDirectory -Force).Attributes = 'Normal'");
                sb.AppendLine("Add-Content \"$($TargetDirectory)\\desktop.ini\" -Value $DesktopIni");
                sb.AppendLine("(Get-Item \"$($TargetDirectory)\\desktop.ini\" -Force).Attributes = 'Hidden, System, Archive'");
                sb.AppendLine("(Get-Item $TargetDirectory -Force).Attributes = 'ReadOnly, Directory'");
                sb.AppendLine("}");
                sb.AppendLine("Else  {");
                sb.AppendLine("(Get-Item $TargetDirectory -Force).Attributes = 'Normal'");
                sb.AppendLine("Add-Content \"$($TargetDirectory)\\desktop.ini\" -Value $DesktopIni");
                sb.AppendLine("(Get-Item \"$($TargetDirectory)\\desktop.ini\" -Force).Attributes = 'Hidden, System, Archive'");
                sb.AppendLine("(Get-Item $TargetDirectory -Force).Attributes = 'ReadOnly, Directory'");
                sb.AppendLine(" }");
                string cmdLine = sb.ToString();
                powerShell.AddScript(cmdLine);
                // Values are passed as script parameters rather than pasted into the script text,
                // so paths with quotes or spaces need no escaping.
                powerShell.AddParameter("TargetDirectory", folder);
                powerShell.AddParameter("IconPath", iconPath);
                powerShell.AddParameter("IconIndex", iconIndex);
                powerShell.Invoke();
            }
        }

        /// <summary>
        /// The wait passed to the pinner after each modern-app pin or unpin.
        /// </summary>
        private const int PinnerWaitAfterwardsInMs = 2000;

        /// <summary>
        /// Uses a literal 2000 rather than PinnerWaitAfterwardsInMs, so changing the constant does
        /// not affect this call.
        /// </summary>
        private void AddFolderToQuickAccess(string target) {
            _pinnerExe.Pin(target, true, PinLocation.QuickAccess, false, 2000);
        }

        /// <summary>
        /// Finds the items of the shell namespace named in the script whose Path equals the target
        /// (PowerShell -EQ ignores case) and invokes the "unpinfromhome" verb on them. Any failure
        /// is logged at debug level and swallowed.
        /// </summary>
        private void RemoveFolderFromQuickAccess(string target) {

            try {
                using (Runspace runSpace = RunspaceFactory.CreateRunspace()) {

                    runSpace.Open();

                    PowerShell powerShell = PowerShell.Create();

                    string cmdLine = "param($TargetPath)" + Environment.NewLine +
                        "((New-Object -ComObject shell.application).Namespace(\"shell:::{679f85cb-0220-4080-b29b-5540cc05aab6}\").Items() | Where-Object { $_.Path -EQ $TargetPath }).InvokeVerb(\"unpinfromhome\")";
                    powerShell.AddScript(cmdLine);
                    powerShell.AddParameter("TargetPath", target);
                    powerShell.Invoke();
                }
            }
            catch (Exception e) {
                _logManager.WriteDebug("Remove From QuickAccess Failed: " + e.Message);
            }

        }

    }
}
