/*
 * Finds the current user's desktop, Start Menu and pinned shortcuts whose description equals a
 * fixed marker, then unpins and deletes those whose target is neither an existing file nor in the
 * valid-targets list. The valid-targets list itself is kept by IValidTargetsFileManager, and the
 * add, remove and delete members simply pass through to it. DeleteMarkedWithoutValidTarget reads
 * that list and expands the search folders. It then reads every .lnk through the Windows Script
 * Host shortcut object and keeps only the marked ones. Each one is judged by
 * ShouldShortcutBeDeleted and, when chosen, handed to UnpinAndDelete. For shortcuts that launch
 * the executable checked in ShouldShortcutBeDeleted, the real target comes from the package XML
 * file and link index given in their arguments. The static overloads take every collaborator as a
 * parameter, so they run without instance state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IWshRuntimeLibrary;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Tools;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Module
{
    internal class FlexAppDiaShortcutManager : IFlexAppDiaShortcutManager
    {
        /// <summary>
        /// FindShortcuts compares this with each shortcut's Description through string.Equals,
        /// which is ordinal and case-sensitive.
        /// </summary>
        private static readonly string Marker = "Created by ProfileUnity™";
	    private readonly ILogManager _logManager;
        private readonly ISafeFilesystemSearch _safeFilesystemSearch;
        private readonly IShortcutExe _shortcutExe;
        private readonly IValidTargetsFileManager _validTargetsFileManager;
        /// <summary>
        /// These paths still hold environment variable tokens and are expanded at each search, so
        /// they resolve against the running user's profile.
        /// </summary>
        private readonly List<string> _placesToLookForLinks = new List<string>
        {
            @"%USERPROFILE%\Desktop",
            @"%APPDATA%\Microsoft\Windows\Start Menu",
            @"%APPDATA%\Microsoft\Internet Explorer\Quick Launch\User Pinned\StartMenu",
            @"%APPDATA%\Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar"
        };

	    public FlexAppDiaShortcutManager(ILogManager logManager, ISafeFilesystemSearch safeFilesystemSearch, IShortcutExe shortcutExe, IValidTargetsFileManager validTargetsFileManager)
        {
            _logManager = logManager;
            _safeFilesystemSearch = safeFilesystemSearch;
            _shortcutExe = shortcutExe;
            _validTargetsFileManager = validTargetsFileManager;
        }

        public virtual void AddToValidTargets(IList<PackageXml> packageXmls)
        {
            _validTargetsFileManager.Add(packageXmls);
        }

        public virtual void RemoveFromValidTargets(IList<PackageXml> packageXmls)
        {
            _validTargetsFileManager.Remove(packageXmls);
        }

        public virtual void RemoveValidTargets()
        {
            _validTargetsFileManager.Delete();
        }

        public virtual void DeleteMarkedWithoutValidTarget()
        {
	        DeleteMarkedWithoutValidTarget(_placesToLookForLinks, Marker, _safeFilesystemSearch, _shortcutExe, _validTargetsFileManager, _logManager);
        }

        internal static void DeleteMarkedWithoutValidTarget(IEnumerable<string> paths, string marker, ISafeFilesystemSearch safeFilesystemSearch, IShortcutExe shortcutExe, IValidTargetsFileManager validTargetsFileManager, ILogManager logManager = null)
        {
            var valid = validTargetsFileManager.Read();
            // Entries are lowercased so the lookup ignores case. If Read returns null, the list
            // stays null and ShouldShortcutBeDeleted treats no target as listed.
            var validTargets = valid?.Select(x => x.ToLowerInvariant()).ToList();
            if (validTargets != null)
            {
                logManager?.WriteDebug("valid targets:");
                foreach (var target in validTargets)
                {
                    logManager?.WriteDebug($"   {target}");
                }
            }
            else
            {
                logManager?.WriteDebug($"no valid targets found found");
            }
            // A Shortcut with only Description set serves as the filter, because FindShortcuts
            // compares only the fields that are non-empty.
            var shortcuts = paths
                .Select(Environment.ExpandEnvironmentVariables)
                .SelectMany(path => FindShortcuts(path, new Shortcut
                {
                    Description = marker
                }, safeFilesystemSearch, logManager))
                .ToList();
            // ToList runs the decision for every found shortcut here, each logging its reason,
            // before the counts below are checked.
            var toDelete = shortcuts.Where(shortcut => ShouldShortcutBeDeleted(shortcut, validTargets, logManager)).ToList();
            if (shortcuts.Count == 0)
            {
                logManager?.WriteDebug("no shortcuts found");
                return;
            }
            if (toDelete.Count == 0)
            {
                logManager?.WriteDebug("no shortcuts to delete found");
                return;
            }
            logManager?.WriteDebug("marked shortcuts:");
            shortcuts.ForEach(x => logManager?.WriteDebug($"   {x.Lnk}"));
            logManager?.WriteDebug("to delete shortcuts:");
            toDelete.ForEach(x => logManager?.WriteDebug($"   {x.Lnk} | {x.Target}"));
            toDelete.ForEach(shortcut => UnpinAndDelete(shortcut, logManager, shortcutExe));
        }

        internal static bool ShouldShortcutBeDeleted(Shortcut shortcut, IList<string> validTargets, ILogManager logManager)
        {
            logManager?.WriteDebug($"ShouldShortcutBeDeleted {shortcut.Lnk}");
            // Shortcuts with no target, no .lnk path, or a .lnk that has vanished are always kept.
            if (string.IsNullOrEmpty(shortcut.Target))
            {
                logManager?.WriteDebug($"   false, target is null or empty");
                return false;
            }
            if (string.IsNullOrEmpty(shortcut.Lnk))
            {
                logManager?.WriteDebug($"   false, lnk is null or empty");
                return false;
            }
            if (!File.Exists(shortcut.Lnk))
            {
                logManager?.WriteDebug($"   false, lnk does not exist");
                return false;
            }
            string target = null;
            // The check runs on the lowercased target, so it matches in any case and in any
            // folder.
            if (shortcut.Target.ToLowerInvariant().Contains("jitcut.exe"))
            {
                // For this executable, the arguments name the package XML file and the link index
                // whose target is the real one.
                if (!TryParseJitCutArgs(shortcut.Arguments, out string packageXmlFile, out int linkIndex))
                {
                    logManager?.WriteDebug($"   false, invalid jitcut args {shortcut.Arguments}");
                    return false;
                }
                if (!File.Exists(packageXmlFile))
                {
                    logManager?.WriteDebug($"   false, jitcut package xml file {packageXmlFile} does not exist");
                    return false;
                }
                PackageXml packageXml = null;
                try
                {
                    packageXml = PackageXmlSerializer.Deserialize(packageXmlFile);
                }
                catch (Exception e)
                {
                    logManager?.WriteWarning($"   false, package xml file could not be read {e.GetType().Name} {e.Message}");
                    return false;
                }
                // The index must fit the link list. For example, index 2 needs at least 3 links,
                // so a file with 2 links keeps the shortcut.
                if (packageXml.Links.Count < (linkIndex + 1))
                {
                    logManager?.WriteWarning($"   false, package xml file does not contain link index {linkIndex}");
                    return false;
                }
                target = packageXml.Links[linkIndex].Target;
                if (string.IsNullOrEmpty(target))
                {
                    logManager?.WriteDebug($"   false, package xml link {linkIndex} target is null or empty");
                    return false;
                }
            }
            else
            {
                target = shortcut.Target;
            }
            target = target.ToLowerInvariant();
            // The list is lowercased again because this method may be called with a raw list.
            validTargets = validTargets?.Select(x => x.ToLowerInvariant()).ToList();
            // File.Exists is false for directories, so a target that is a folder counts as missing
            // unless it is listed.
            var exists = File.Exists(target);
            var valid = validTargets != null && validTargets.Any(x => x == target);
            // The shortcut is kept if either test passes, and deleted only when the target is both
            // absent and not listed.
            if (exists || valid)
            {
                if (exists)
                {
                    logManager?.WriteDebug($"   false, target={target} exists");
                }

                if (valid)
                {
                    logManager?.WriteDebug($"   false, target={target} is valid target");
                }
                return false;
            }
            logManager?.WriteDebug($"   true, target={target} does not exist");
            return true;
        }

        internal static bool TryParseJitCutArgs(string args, out string packageXmlFile, out int linkIndex)
        {
            // The outputs are preset so that every failing return leaves null and -1.
            packageXmlFile = null;
            linkIndex = -1;
            if (string.IsNullOrEmpty(args))
            {
                return false;
            }
            // The arguments must begin with a quoted path, such as "\"C:\\p\\pkg.xml\" 3".
            if (!args.StartsWith("\""))
            {
                return false;
            }
            var str = args;
            str = str.Substring(1);
            var endIndex = str.IndexOf("\"");
            if (endIndex < 0)
            {
                return false;
            }
            var file = str.Substring(0, endIndex);
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            // Example: "\"C:\\p\\pkg.xml\" 3" has the path removed to give "\"\" 3", loses its
            // quotes to give " 3", and trims to "3", which parses as 3. Any other text left after
            // the path makes the parse fail.
            var other = args.Replace(file, "").Replace("\"", "").Trim();
            if (int.TryParse(other, out var link))
            {
                packageXmlFile = file;
                linkIndex = link;
                return true;
            }
            return false;
        }

        internal static void UnpinAndDelete(Shortcut shortcut, ILogManager logManager, IShortcutExe shortcutExe)
        {
            logManager?.WriteDebug($"unpinning and deleting {shortcut.Lnk}");
            // The .lnk can disappear between the search and this call, and that case counts as
            // done.
            if (!File.Exists(shortcut.Lnk))
            {
                logManager?.WriteDebug("lnk no longer exists, done.");
                return;
            }
            logManager?.WriteDebug("unpinning...");
            // Unpinning runs while the .lnk still exists, and its existence is checked again
            // before the delete.
            shortcutExe.UnpinAll(shortcut.Lnk);
            logManager?.WriteDebug("deleteing...");
            if (File.Exists(shortcut.Lnk))
            {
                File.Delete(shortcut.Lnk);
            }
        }

        internal static List<Shortcut> FindShortcuts(string path, Shortcut matching, ISafeFilesystemSearch safeFilesystemSearch, ILogManager logManager=null)
        {
            logManager?.WriteDebug($"FindShortcuts path={path}");
            // A folder that does not exist adds nothing, so profiles without one of the search
            // folders still work.
            if (!Directory.Exists(path))
            {
                logManager?.WriteDebug("FindShortcuts path does not exist");
                return new List<Shortcut>();
            }
            var lnks = new List<string>();
            // The search fills the list that is passed in, recursing into subfolders.
            safeFilesystemSearch.GetFiles(path, "*.lnk", SearchOption.AllDirectories, lnks);
            logManager?.WriteDebug($"FindShortcuts found {lnks.Count} lnks");
            // Unreadable shortcuts come back as null and are dropped. The query is lazy, so each
            // Count() and the final ToList read every .lnk again.
            var shortcuts = lnks.Select(ReadShortcut).Where(x => x != null);
            logManager?.WriteDebug($"FindShortcuts read {shortcuts.Count()} shortcuts");
            if (matching != null)
            {
                if (!string.IsNullOrEmpty(matching.Target))
                {
                    // Each filter uses ordinal, case-sensitive equality, and only fields set on
                    // matching are compared.
                    shortcuts = shortcuts.Where(x => string.Equals(x.Target, matching.Target));
                }
                if (!string.IsNullOrEmpty(matching.Arguments))
                {
                    shortcuts = shortcuts.Where(x => string.Equals(x.Arguments, matching.Arguments));
                }
                if (!string.IsNullOrEmpty(matching.WorkingDir))
                {
                    shortcuts = shortcuts.Where(x => string.Equals(x.WorkingDir, matching.WorkingDir));
                }
                if (!string.IsNullOrEmpty(matching.Description))
                {
                    shortcuts = shortcuts.Where(x => string.Equals(x.Description, matching.Description));
                }
            }
            logManager?.WriteDebug($"FindShortcuts matched {shortcuts.Count()} shortcuts");
            return shortcuts.ToList();
        }

        internal static Shortcut ReadShortcut(string lnk)
        {
            try
            {
                if (!File.Exists(lnk))
                {
                    return null;
                }
                // CreateShortcut on an existing path loads the stored properties of that .lnk. Any
                // exception here yields null, which skips the file.
                var shell = new WshShell();
                IWshShortcut shell2 = (IWshShortcut)shell.CreateShortcut(lnk);

                return new Shortcut
                {
                    Lnk = shell2.FullName,
                    Target = ReplaceX86IfExists(shell2.TargetPath),
                    Arguments = shell2.Arguments,
                    WorkingDir = shell2.WorkingDirectory,
                    Description = shell2.Description
                };
            }
            catch
            {
                return null;
            }
        }

        private static string ReplaceX86IfExists(string input)
        {
            var @return = input;
            // Example: a missing "C:\Program Files (x86)\App\a.exe" becomes "C:\Program
            // Files\App\a.exe" when that path exists. If neither exists, the input is returned
            // unchanged.
            if (!File.Exists(@return) && !Directory.Exists(@return))
            {
                var x86 = ReplaceFirst(@return, " (x86)\\", "\\");
                if (File.Exists(x86) || Directory.Exists(x86))
                {
                    @return = x86;
                }
            }
            return @return;
        }

        private static string ReplaceFirst(string text, string search, string replace)
        {
            // The search ignores case and replaces only the first occurrence.
            int pos = text.IndexOf(search, StringComparison.InvariantCultureIgnoreCase);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        internal static void SetDescription(Shortcut shortcut)
        {
            SetDescription(shortcut.Lnk, shortcut.Description);
        }

        /// <summary>
        /// Does nothing when the .lnk is missing. Otherwise it loads the existing shortcut, changes
        /// only its description and saves it back to the same file.
        /// </summary>
        internal static void SetDescription(string lnk, string description)
        {
            if (!File.Exists(lnk))
            {
                return;
            }
            var shell = new WshShell();
            IWshShortcut shell2 = (IWshShortcut)shell.CreateShortcut(lnk);
            shell2.Description = description;
            shell2.Save();
        }

        /// <summary>
        /// Plain data holder whose unset properties stay null, which FindShortcuts treats as
        /// match-anything.
        /// </summary>
        internal class Shortcut
        {
            public Shortcut()
            {
            }

            public Shortcut(string lnk, string target, string description)
            {
                Lnk = lnk;
                Target = target;
                Description = description;
            }

            public Shortcut(string lnk, string target, string arguments, string workingDir, string description)
            {
                Lnk = lnk;
                Target = target;
                Arguments = arguments;
                WorkingDir = workingDir;
                Description = description;
            }

            public string Lnk { get; set; }

            public string Target { get; set; }

            public string Arguments { get; set; }

            public string WorkingDir { get; set; }

            public string Description { get; set; }
        }
    }
}
