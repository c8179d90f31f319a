// Stand-in for brisatec_userapp_trigger64.exe, the product's native launcher that starts a program
// elevated (/elevate) or de-elevated (/deelevate) in the user's session and sets file and browser
// associations (/assoc, /browser). Nothing changes rights here: /elevate and /deelevate start the
// program as it is (waiting for it unless /async), and every run appends its command line and
// result to trigger.log in the /log folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TriggerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var mode = args.FirstOrDefault() ?? "";
            var async = args.Contains("/async", StringComparer.OrdinalIgnoreCase);
            var logIndex = Array.FindIndex(args, a => string.Equals(a, "/log", StringComparison.OrdinalIgnoreCase));
            var log = logIndex >= 0 && logIndex + 1 < args.Length ? args[logIndex + 1] : null;

            int result;
            if (mode == "/elevate" || mode == "/deelevate")
            {
                // The program follows the switches: the first argument after /async and /log <dir>.
                var rest = args.Skip(1).Where((a, i) => !string.Equals(a, "/async", StringComparison.OrdinalIgnoreCase)).ToList();
                var at = rest.FindIndex(a => string.Equals(a, "/log", StringComparison.OrdinalIgnoreCase));
                if (at >= 0) rest.RemoveRange(at, Math.Min(2, rest.Count - at));
                // Mono's parser of the command line reads a backslash as an escape: each is doubled.
                result = rest.Count == 0 ? 1 : Start(rest[0], string.Join(" ", rest.Skip(1).Select(Quote)).Replace("\\", "\\\\"), async);
            }
            else
                result = (mode == "/assoc" && args.Length == 3) || (mode == "/browser" && args.Length == 2) ? 0 : 1;

            if (!string.IsNullOrEmpty(log))
            {
                Directory.CreateDirectory(log);
                File.AppendAllText(Path.Combine(log, "trigger.log"), $"{string.Join(" ", args.Select(Quote))} -> {result}{Environment.NewLine}");
            }
            return result;
        }

        private static int Start(string program, string arguments, bool async)
        {
            if (!File.Exists(program))
                return 2;
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                if (async)
                    return 0;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Quote(string arg) => arg.Contains(' ') || arg.Contains('\\') ? "\"" + arg + "\"" : arg;
    }
}
