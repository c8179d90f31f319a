/*
 * Finds and removes Windows .lnk shortcuts whose description carries a fixed marker once what they
 * point to is gone. Shortcut properties are read and written through the WSH COM shortcut object.
 * For shortcuts that launch jitcut.exe, the real target is looked up in a package XML file using a
 * link index taken from the arguments. A valid-targets file, kept up to date through the Add,
 * Remove and Delete methods, lists targets that keep a marked shortcut even when the target file
 * is missing. A separate search returns shortcuts in given folders whose target begins with a
 * given prefix.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IWshRuntimeLibrary;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

#endregion

namespace BrisaTec.ProfileUnity.Client.Common.Module
{
    public interface IFlexAppDiaShortcutManager
    {
        void AddToValidTargets(IList<PackageXml> packageXmls);

        void RemoveFromValidTargets(IList<PackageXml> packageXmls);

        void RemoveValidTargets();

        void DeleteMarkedWithoutValidTarget();

        List<string> FindLnksWithTargetLike(List<string> paths, string target);
    }

    public class FlexAppDiaShortcutManager : IFlexAppDiaShortcutManager
    {
        /// <summary>
        /// Only shortcuts whose Description equals this text exactly are considered for deletion,
        /// because FindShortcuts compares with case-sensitive string.Equals.
        /// </summary>
        private static readonly string Marker = "Created by ProfileUnity™";

        /// <summary>
        /// These folders are searched recursively. Their environment variables are expanded only
        /// when a search runs, so they resolve against the environment of the current process.
        /// </summary>
        private readonly List<string> _placesToLookForLinks = new List<string>
        {
            "%USERPROFILE%\\Desktop",
            "%APPDATA%\\Microsoft\\Windows\\Start Menu",
            "%APPDATA%\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\StartMenu",
            "%APPDATA%\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar"
        };

        private readonly ILogManager _logManager;
        private readonly IFilesystemSearch _safeFilesystemSearch;
        private readonly IShortcutExe _shortcutExe;
        private readonly IValidTargetsFileManager _validTargetsFileManager;

        public FlexAppDiaShortcutManager(ILogManager logManager, IFilesystemSearch safeFilesystemSearch, IShortcutExe shortcutExe,
            IValidTargetsFileManager validTargetsFileManager)
        {
            _logManager = logManager;
            _safeFilesystemSearch = safeFilesystemSearch;
            _shortcutExe = shortcutExe;
            _validTargetsFileManager = validTargetsFileManager;
        }

        /// <summary>
        /// Targets added here keep marked shortcuts that point to them from being deleted by
        /// DeleteMarkedWithoutValidTarget, even if the target file does not exist.
        /// </summary>
        [Log]
        public virtual void AddToValidTargets(IList<PackageXml> packageXmls)
        {
            _validTargetsFileManager.Add(packageXmls);
        }

        [Log]
        public virtual void RemoveFromValidTargets(IList<PackageXml> packageXmls)
        {
            _validTargetsFileManager.Remove(packageXmls);
        }

        [Log]
        public virtual void RemoveValidTargets()
        {
            _validTargetsFileManager.Delete();
        }

        /// <summary>
        /// Passes the fixed folder list, the marker and the injected services to the static
        /// overload, which holds the logic.
        /// </summary>
        [Log]
        public virtual void DeleteMarkedWithoutValidTarget()
        {
            DeleteMarkedWithoutValidTarget(_placesToLookForLinks, Marker, _safeFilesystemSearch, _shortcutExe, _validTargetsFileManager, _logManager);
        }

        [Log(Args = true)]
        public List<string> FindLnksWithTargetLike(List<string> paths, string target)
        {
            // An empty prefix is rejected up front because StartsWith("") is true for every string
            // and would match every shortcut found.
            if (string.IsNullOrEmpty(target))
            {
                _logManager.WriteDebug("target was null or empty, done");
                return new List<string>();
            }

            var expandedPaths = paths.Select(Environment.ExpandEnvironmentVariables).ToList();
            _logManager.WriteDebug("expandedPaths:");
            expandedPaths.ForEach(x => _logManager.WriteDebug("   " + x));

            var foundLnks = new List<string>();
            foreach (var path in expandedPaths)
            {
                // Results from every folder are appended in order. A shortcut found under two
                // overlapping folders would therefore appear twice.
                foundLnks.AddRange(_safeFilesystemSearch.GetFilesAndFolders(path, "*.lnk", SearchOption.AllDirectories));
            }

            _logManager.WriteDebug("foundLnks:");
            foundLnks.ForEach(x => _logManager.WriteDebug("   " + x));

            var lnksMatchingTarget = new List<string>();
            foreach (var lnk in foundLnks)
            {
                // GetShortcutTarget returns null when the file is missing or cannot be read, and
                // such shortcuts are skipped. Quotes are stripped before the case-insensitive
                // prefix test. For example, prefix C:\Tools matches a target of
                // "c:\tools\app.exe".
                var lnkTarget = GetShortcutTarget(lnk);
                if (!string.IsNullOrEmpty(lnkTarget))
                {
                    lnkTarget = lnkTarget.Replace("\"", "");
                    if (lnkTarget.StartsWith(target, StringComparison.InvariantCultureIgnoreCase))
                    {
                        lnksMatchingTarget.Add(lnk);
                    }
                }
            }

            _logManager.WriteDebug("lnksMatchingTarget:");
            lnksMatchingTarget.ForEach(x => _logManager.WriteDebug("   " + x));

            return lnksMatchingTarget;
        }

        internal static void DeleteMarkedWithoutValidTarget(IEnumerable<string> paths, string marker, IFilesystemSearch safeFilesystemSearch,
            IShortcutExe shortcutExe, IValidTargetsFileManager validTargetsFileManager, ILogManager logManager = null)
        {
            // Read may return null, and that case is carried through as a null list. Entries are
            // lowercased so they can be compared with the lowercased target in
            // ShouldShortcutBeDeleted.
            var validTargetsRaw = validTargetsFileManager.Read();
            var validTargets = validTargetsRaw?.Select(x => x.ToLowerInvariant()).ToList();
            if (validTargets != null)
            {
                logManager?.WriteDebug("valid targets:");
                foreach (var validTarget in validTargets)
                {
                    logManager?.WriteDebug("   " + validTarget);
                }
            }
            else
            {
                logManager?.WriteDebug("no valid targets found found");
            }

            // The template has only Description set, so FindShortcuts filters on the marker alone
            // and keeps all other fields as wildcards.
            var matchingShortcuts = paths.Select(Environment.ExpandEnvironmentVariables).SelectMany(
                path => FindShortcuts(path, new Shortcut {Description = marker}, safeFilesystemSearch, logManager)).ToList();
            var shortcutsToDelete =
                matchingShortcuts.Where(shortcut => ShouldShortcutBeDeleted(shortcut, validTargets, logManager)).ToList();

            // Nothing is logged or deleted when no marked shortcuts were found or none of them
            // qualified.
            if (matchingShortcuts.Count == 0)
            {
                logManager?.WriteDebug("no shortcuts found");
                return;
            }

            if (shortcutsToDelete.Count == 0)
            {
                logManager?.WriteDebug("no shortcuts to delete found");
                return;
            }

            logManager?.WriteDebug("marked shortcuts:");
            matchingShortcuts.ForEach(x => logManager?.WriteDebug("   " + x.Lnk));

            logManager?.WriteDebug("to delete shortcuts:");
            shortcutsToDelete.ForEach(x => logManager?.WriteDebug("   " + x.Lnk + " | " + x.Target));

            // Each shortcut is unpinned before its file is deleted.
            shortcutsToDelete.ForEach(shortcut => UnpinAndDelete(shortcut, logManager, shortcutExe));
        }

        /// <summary>
        /// Holds the fields read from one .lnk file. In FindShortcuts it also serves as a match
        /// template, where null or empty fields match anything.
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

        /// <summary>
        /// Returns true only when the .lnk file exists, its target is non-empty, and the resolved
        /// target neither exists as a file nor appears in the valid-targets list. Every other
        /// outcome, including an unreadable package XML, returns false, so the shortcut is kept.
        /// </summary>
        internal static bool ShouldShortcutBeDeleted(Shortcut shortcut, IList<string> validTargets, ILogManager logManager)
        {
            logManager?.WriteDebug("ShouldShortcutBeDeleted " + shortcut.Lnk);

            if (string.IsNullOrEmpty(shortcut.Target))
            {
                logManager?.WriteDebug("   false, target is null or empty");
                return false;
            }

            if (string.IsNullOrEmpty(shortcut.Lnk))
            {
                logManager?.WriteDebug("   false, lnk is null or empty");
                return false;
            }

            if (!File.Exists(shortcut.Lnk))
            {
                logManager?.WriteDebug("   false, lnk does not exist");
                return false;
            }

            string target;
            // For jitcut.exe shortcuts the shortcut's own target is the launcher, so the checked
            // target comes from the package XML link selected by the index in the arguments.
            if (shortcut.Target.ToLowerInvariant().Contains("jitcut.exe"))
            {
                var isJitCutArgValid = TryParseJitCutArgs(shortcut.Arguments, out var packageXmlFile, out var linkIndex);
                if (!isJitCutArgValid)
                {
                    logManager?.WriteDebug("   false, invalid jitcut args " + shortcut.Arguments);
                    return false;
                }

                if (!File.Exists(packageXmlFile))
                {
                    logManager?.WriteDebug("   false, jitcut package xml file " + packageXmlFile + " does not exist");
                    return false;
                }

                PackageXml packageXml = null;
                try
                {
                    packageXml = PackageXmlSerializer.Deserialize(packageXmlFile);
                }
                catch (Exception ex)
                {
                    logManager?.WriteWarning("   false, package xml file could not be read " + ex.GetType().Name + " " + ex.Message);
                    return false;
                }

                // The index must address an existing link. For example, with 3 links an index of 3
                // gives 3 < 4 and is rejected, while an index of 2 passes.
                if (packageXml.Links.Count < linkIndex + 1)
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

            // Both sides are lowercased so that matching is case-insensitive. The list is
            // lowercased again here because callers may pass it without lowercasing.
            target = target.ToLowerInvariant();
            validTargets = validTargets?.Select(x => x.ToLowerInvariant()).ToList();

            // An existing file or a registered valid target is each enough to keep the shortcut.
            // Both reasons are logged when both apply.
            var targetExists = File.Exists(target);
            var targetIsValid = validTargets != null && validTargets.Any(x => x == target);
            if (targetExists || targetIsValid)
            {
                if (targetExists)
                {
                    logManager?.WriteDebug("   false, target=" + target + " exists");
                }

                if (targetIsValid)
                {
                    logManager?.WriteDebug("   false, target=" + target + " is valid target");
                }

                return false;
            }

            logManager?.WriteDebug("   true, target=" + target + " does not exist");
            return true;
        }

        /// <summary>
        /// Expects the arguments to be a quoted path followed by an integer. On any other shape it
        /// returns false, leaving packageXmlFile null and linkIndex at -1.
        /// </summary>
        internal static bool TryParseJitCutArgs(string args, out string packageXmlFile, out int linkIndex)
        {
            packageXmlFile = null;
            linkIndex = -1;

            if (string.IsNullOrEmpty(args))
            {
                return false;
            }

            if (!args.StartsWith("\""))
            {
                return false;
            }

            // Drops the opening quote so that the next quote found marks the end of the path. For
            // "\"C:\p\a.xml\" 2" the text between the quotes is C:\p\a.xml.
            var pathEndFound = args.Substring(1);
            var pathEndIndex = pathEndFound.IndexOf("\"");
            if (pathEndIndex < 0)
            {
                return false;
            }

            var possiblePackageXmlFile = pathEndFound.Substring(0, pathEndIndex);
            if (string.IsNullOrEmpty(possiblePackageXmlFile))
            {
                return false;
            }

            // Removes the path text and every quote, then trims. In the example this leaves "2",
            // which parses to index 2. Any other leftover text makes the parse fail.
            var isNumberValid = int.TryParse(args.Replace(possiblePackageXmlFile, "").Replace("\"", "").Trim(), out var parsedInt);
            if (isNumberValid)
            {
                packageXmlFile = possiblePackageXmlFile;
                linkIndex = parsedInt;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The file is checked first because it may have been removed after it was found. If it is
        /// already gone, nothing is unpinned.
        /// </summary>
        internal static void UnpinAndDelete(Shortcut shortcut, ILogManager logManager, IShortcutExe shortcutExe)
        {
            logManager?.WriteDebug("unpinning and deleting " + shortcut.Lnk);

            if (!File.Exists(shortcut.Lnk))
            {
                logManager?.WriteDebug("lnk no longer exists, done.");
                return;
            }

            logManager?.WriteDebug("unpinning...");
            // The file is checked again after unpinning so that File.Delete only runs on a .lnk
            // file that still exists.
            shortcutExe.UnpinAll(shortcut.Lnk);

            logManager?.WriteDebug("deleteing...");
            if (File.Exists(shortcut.Lnk))
            {
                File.Delete(shortcut.Lnk);
            }
        }

        /// <summary>
        /// Returns an empty list for a missing folder and silently drops .lnk files that cannot be
        /// read. Each non-empty template field adds an exact, case-sensitive filter, and a null
        /// template returns every readable shortcut.
        /// </summary>
        internal static List<Shortcut> FindShortcuts(string path, Shortcut matching, IFilesystemSearch safeFilesystemSearch,
            ILogManager logManager = null)
        {
            logManager?.WriteDebug("FindShortcuts path=" + path);
            if (!Directory.Exists(path))
            {
                logManager?.WriteDebug("FindShortcuts path does not exist");
                return new List<Shortcut>();
            }

            var shortcutPaths = new List<string>();
            safeFilesystemSearch.GetFiles(path, "*.lnk", SearchOption.AllDirectories, shortcutPaths);
            logManager?.WriteDebug($"FindShortcuts found {shortcutPaths.Count} lnks");

            // This is a deferred query, so each Count() below and the final ToList read and filter
            // the .lnk files again.
            var shortcuts = shortcutPaths.Select(ReadShortcut).Where(x => x != null);
            logManager?.WriteDebug($"FindShortcuts read {shortcuts.Count()} shortcuts");

            if (matching != null)
            {
                if (!string.IsNullOrEmpty(matching.Target))
                {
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

        /// <summary>
        /// Returns null for a missing file or for any exception thrown while opening it, so callers
        /// only need a null check.
        /// </summary>
        public static string GetShortcutTarget(string lnk)
        {
            try
            {
                if (!File.Exists(lnk))
                {
                    return null;
                }

                // CreateShortcut on an existing path loads that file's properties. Nothing is
                // written to disk unless Save is called.
                var shell = new WshShell();
                var dynamicShortcut = shell.CreateShortcut(lnk);
                var shortcut = (IWshShortcut) dynamicShortcut;
                return ReplaceX86IfExists(shortcut.TargetPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a Shortcut from the .lnk properties, with the target adjusted by
        /// ReplaceX86IfExists. Returns null for a missing file or on any exception, and
        /// FindShortcuts filters out those nulls.
        /// </summary>
        internal static Shortcut ReadShortcut(string lnk)
        {
            try
            {
                if (!File.Exists(lnk))
                {
                    return null;
                }

                var shell = new WshShell();
                var dynamicShortcut = shell.CreateShortcut(lnk);
                var shortcut = (IWshShortcut) dynamicShortcut;

                return new Shortcut
                {
                    Lnk = shortcut.FullName,
                    Target = ReplaceX86IfExists(shortcut.TargetPath),
                    Arguments = shortcut.Arguments,
                    WorkingDir = shortcut.WorkingDirectory,
                    Description = shortcut.Description
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A path that exists as a file or folder is returned unchanged. Otherwise the first "
        /// (x86)\" segment is removed, and that version is used if it exists. For example, a
        /// missing C:\Program Files (x86)\App\a.exe becomes C:\Program Files\App\a.exe when the
        /// latter exists.
        /// </summary>
        private static string ReplaceX86IfExists(string input)
        {
            var result = input;

            if (!File.Exists(result) && !Directory.Exists(result))
            {
                var x86FilePath = ReplaceFirst(result, " (x86)\\", "\\");
                if (File.Exists(x86FilePath) || Directory.Exists(x86FilePath))
                {
                    result = x86FilePath;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches case-insensitively and replaces only the first occurrence. When the search text
        /// is absent, the input is returned as it is.
        /// </summary>
        private static string ReplaceFirst(string text, string search, string replace)
        {
            var pos = text.IndexOf(search, StringComparison.InvariantCultureIgnoreCase);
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
        /// Overwrites the Description of an existing .lnk file and saves it. A missing file is
        /// silently ignored.
        /// </summary>
        internal static void SetDescription(string lnk, string description)
        {
            if (!File.Exists(lnk))
            {
                return;
            }

            var shell = new WshShell();
            var dynamicShortcut = shell.CreateShortcut(lnk);
            var shortcut = (IWshShortcut) dynamicShortcut;
            shortcut.Description = description;
            shortcut.Save();
        }
    }
}
