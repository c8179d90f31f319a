// Stand-in for vhd.exe, the product's native virtual disk tool, which the Framework's VhdExeCommand
// and 024's VhdHandler run. No disk is attached here: a child disk is a file naming its parent, a
// disk made by /c a file holding the command line that made it, and a mount is a mounted.txt file
// in the mount folder plus a "<disk>.mounted" file naming that folder (empty for /attachonly), which
// /unmount removes; /return N exits with N, /findparent writes a child's parent path (empty for
// none) to a file, /upgradefrom copies the disk (a conversion), /compact and /y (merge) leave it as
// it is. The disk is /path (or 024's /p). Every run is appended to vhd.log in the /log folder.
using System;
using System.IO;
using System.Linq;

namespace VhdStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string Value(string name)
            {
                var i = Array.FindIndex(args, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            }
            bool Has(string name) => args.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));

            var path = Value("/path") ?? Value("/p");
            int result;
            string message;
            if (Has("/createchild"))
            {
                var parent = Value("/parent");
                if (!File.Exists(parent))
                {
                    result = 2;
                    message = $"parent '{parent}' not found";
                }
                else
                {
                    var dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllText(path, "parent=" + parent);
                    result = 0;
                    message = $"created child '{path}' of '{parent}'";
                }
            }
            else if (Has("/c"))
            {
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(path, string.Join(" ", args));
                result = 0;
                message = $"created '{path}'";
            }
            else if (Has("/unmount"))
            {
                var mounted = path + ".mounted";
                if (!File.Exists(mounted))
                {
                    result = 3;
                    message = $"'{path}' is not mounted";
                }
                else
                {
                    var mountDir = File.ReadAllText(mounted);
                    if (mountDir != "") File.Delete(Path.Combine(mountDir, "mounted.txt"));
                    File.Delete(mounted);
                    result = 0;
                    message = $"unmounted '{path}' from '{mountDir}'";
                }
            }
            else if (Value("/mount") != null)
            {
                var mountDir = Value("/mount");
                if (!File.Exists(path))
                {
                    result = 2;
                    message = $"disk '{path}' not found";
                }
                else
                {
                    Directory.CreateDirectory(mountDir);
                    File.WriteAllText(Path.Combine(mountDir, "mounted.txt"), path);
                    File.WriteAllText(path + ".mounted", mountDir);
                    result = 0;
                    message = $"mounted '{path}' on '{mountDir}'";
                }
            }
            else if (Has("/attachonly"))
            {
                result = File.Exists(path) ? 0 : 2;
                if (result == 0) File.WriteAllText(path + ".mounted", "");
                message = result == 0 ? $"attached '{path}'" : $"disk '{path}' not found";
            }
            else if (Value("/return") != null)
            {
                result = int.Parse(Value("/return"));
                message = $"returning {result}";
            }
            else if (Value("/findparent") != null)
            {
                var content = File.Exists(path) ? File.ReadAllText(path) : "";
                var parent = content.StartsWith("parent=") ? content.Substring("parent=".Length) : "";
                File.WriteAllText(Value("/findparent"), parent);
                result = 0;
                message = $"parent of '{path}' is '{parent}'";
            }
            else if (Value("/upgradefrom") != null)
            {
                File.Copy(Value("/upgradefrom"), path, true);
                result = 0;
                message = $"converted '{Value("/upgradefrom")}' to '{path}'";
            }
            else if (Has("/compact") || Has("/y"))
            {
                result = File.Exists(path) ? 0 : 2;
                message = result == 0 ? $"{(Has("/y") ? "merged" : "compacted")} '{path}'" : $"disk '{path}' not found";
            }
            else if (Has("/flexdisk"))
            {
                // The FlexDisk pass of the native tool has no disk of its own to act on here.
                result = 0;
                message = "flexdisk";
            }
            else
            {
                result = 1;
                message = "unsupported command";
            }

            var log = Value("/log");
            if (!string.IsNullOrEmpty(log))
            {
                Directory.CreateDirectory(log);
                File.AppendAllText(Path.Combine(log, "vhd.log"), $"{string.Join(" ", args)} -> {result} {message}{Environment.NewLine}");
            }
            Console.WriteLine(message);
            return result;
        }
    }
}
