using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using IWshRuntimeLibrary;
using File = System.IO.File;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
    /// <summary>
    /// File work of the shortcut and ThinApp modules: .lnk and .url files, and the items of the
    /// user's start layout.
    /// </summary>
    internal static class PinTaskUtils
    {
        /// <summary>
        /// The apps pinned in the user's start layout (Export-StartLayout): their AppUserModelIDs
        /// and desktop link paths.
        /// </summary>
        public static List<string> ParseStartLayout(ILogManager logManager, ICommandLineManager commandLineManager)
        {
            var layoutFile = Path.Combine(Path.GetTempPath(), "StartLayout-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                commandLineManager.RunAndLogOutput("powershell.exe", "-NoProfile -Command \"Export-StartLayout -Path '" + layoutFile + "'\"");
                if (!File.Exists(layoutFile))
                {
                    logManager.WriteWarning("no start layout exported");
                    return new List<string>();
                }

                return XDocument.Load(layoutFile).Descendants()
                    .SelectMany(x => x.Attributes().Where(a => a.Name.LocalName == "AppUserModelID" || a.Name.LocalName == "DesktopApplicationLinkPath"))
                    .Select(a => Environment.ExpandEnvironmentVariables(a.Value))
                    .Distinct()
                    .ToList();
            }
            finally
            {
                if (File.Exists(layoutFile)) File.Delete(layoutFile);
            }
        }

        /// <summary>
        /// Deletes a file, read-only or not.
        /// </summary>
        public static void DeleteFile(string file)
        {
            if (!File.Exists(file)) return;
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        /// <summary>
        /// Deletes every file with the extension (".lnk", ...) in the folder.
        /// </summary>
        public static void DeleteAllFiles(string folder, string fileExtension)
        {
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, "*" + fileExtension))
            {
                DeleteFile(file);
            }
        }

        /// <summary>
        /// Writes a .lnk through the shell. The description marks the link as created by the
        /// shortcut module. Icon and window style are logged: the shell link interface the client
        /// declares has no members for them.
        /// </summary>
        public static void CreateShortcut(string target, string arguments, string file, string startIn, string icon,
            string description, int iconIndex, ShortcutWindowStyleType windowStyle, ILogManager logManager)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var shell = (IWshShell)new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(file);
            shortcut.TargetPath = target;
            shortcut.Arguments = arguments ?? "";
            shortcut.WorkingDirectory = startIn ?? "";
            shortcut.Description = description ?? "";
            shortcut.Save();
            logManager.WriteDebug($"created '{file}' -> '{target}' (icon '{icon}',{iconIndex}, {windowStyle})");
        }

        /// <summary>
        /// Writes a .url internet shortcut.
        /// </summary>
        public static void CreateWeblink(string file, string url, string icon, int iconIndex)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var lines = new List<string> { "[InternetShortcut]", "URL=" + url };
            if (!string.IsNullOrEmpty(icon))
            {
                lines.Add("IconFile=" + icon);
                lines.Add("IconIndex=" + iconIndex);
            }
            File.WriteAllText(file, string.Join("\r\n", lines) + "\r\n");
        }
    }
}
