// Stand-in for BrisaTec.ProfileUnity.Client.Shortcut.exe, the product's native helper that pins
// shortcuts to the Start menu or the taskbar, as 009's ShortcutExe runs it:
// /p|/u /s|/t "target" "arguments" "name" "working dir" "window style" "icon" "icon index" pins a
// shortcut (a .lnk named after it) or unpins the ones of that target and arguments, and /ua "lnk"
// unpins the lnk's target and arguments from both. The pins are .lnk files in the user's
// Quick Launch\User Pinned\StartMenu and TaskBar folders (under the application data folder).
using System;
using System.IO;
using System.Linq;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace ShortcutStandIn
{
    internal static class Program
    {
        private static readonly WshShell Shell = new WshShell();

        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "/ua")
            {
                var lnk = (IWshShortcut)Shell.CreateShortcut(args[1]);
                Console.WriteLine($"unpinned {Unpin("StartMenu", lnk) + Unpin("TaskBar", lnk)} pins of '{args[1]}'");
                return 0;
            }
            if (args.Length != 9 || (args[0] != "/p" && args[0] != "/u") || (args[1] != "/s" && args[1] != "/t"))
            {
                Console.WriteLine("unsupported command");
                return 1;
            }
            var pins = args[1] == "/s" ? "StartMenu" : "TaskBar";
            var shortcut = (IWshShortcut)Shell.CreateShortcut(Path.Combine(Folder(pins), args[4] + ".lnk"));
            shortcut.TargetPath = args[2];
            shortcut.Arguments = args[3];
            shortcut.WorkingDirectory = args[5];
            if (args[0] == "/u")
            {
                Console.WriteLine($"unpinned {Unpin(pins, shortcut)} pins of '{args[2]}'");
                return 0;
            }
            Directory.CreateDirectory(Folder(pins));
            shortcut.Save();
            Console.WriteLine($"pinned '{shortcut.FullName}'");
            return 0;
        }

        private static string Folder(string pins) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Internet Explorer", "Quick Launch", "User Pinned", pins);

        private static int Unpin(string pins, IWshShortcut like)
        {
            var matching = (Directory.Exists(Folder(pins)) ? Directory.GetFiles(Folder(pins), "*.lnk") : new string[0])
                .Where(f => ((IWshShortcut)Shell.CreateShortcut(f)) is var pin && pin.TargetPath == like.TargetPath && pin.Arguments == like.Arguments).ToList();
            matching.ForEach(File.Delete);
            return matching.Count;
        }
    }
}
