// Stand-in for brisatec_userapp_player64.exe, the product's native player that replays a mounted
// package into the user's session (/replay) and reverses it (/reverse). Nothing is replayed here:
// each run checks the package folder and appends its command to player.log in the /log folder.
using System;
using System.IO;

namespace PlayerStandIn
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

            var command = Value("/replay") != null ? "replay" : Value("/reverse") != null ? "reverse" : null;
            var dir = Value("/" + command);
            var result = command == null ? 1 : Directory.Exists(dir) ? 0 : 2;
            var log = Value("/log");
            if (!string.IsNullOrEmpty(log))
            {
                Directory.CreateDirectory(log);
                File.AppendAllText(Path.Combine(log, "player.log"), $"{string.Join(" ", args)} -> {result}{Environment.NewLine}");
            }
            return result;
        }
    }
}
