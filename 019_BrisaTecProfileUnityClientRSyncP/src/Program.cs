/*
 * Runs the bundled rsync.exe and passes along the caller's argument text as it was typed. If the
 * first argument is /WriteSync followed by a folder, those two are cut off first, and after a zero
 * exit code the machine name and a timestamp are recorded in FD.ini in that folder. Main parses
 * the command line, ProcessRun starts rsync and waits for it, and TimeStamp and WriteIni build the
 * record. The rsync exit code becomes this program's exit code; an exception is written to a log
 * file in the temp folder and returns 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.RSyncPlus {
    internal class Program {
        private const string WriteSync = "/WriteSync";

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        private static int Main(string[] args) {
            try {
                // With no arguments rsync is not started. This also keeps the command-line
                // trimming below from running on text that has nothing after the executable name.
                if (args == null || args.Length == 0) return 0;
                var writeSyncFlag = args.Length > 0 && args[0] == WriteSync;
                // The folder is only taken when /WriteSync is the very first argument and a second
                // argument exists.
                var writeSyncFolder = args.Length > 1 && writeSyncFlag ? args[1] : null;
                var initialExe = Environment.GetCommandLineArgs()[0];
                // strip the 1st argument from the command line
                var rawCmd = Environment.CommandLine;
                // The raw command line is used rather than args so rsync sees its quoting as
                // typed. For example, "C:\x\p.exe" -av a b loses the path to become "" -av a b,
                // the quotes are trimmed to give " -av a b", and Substring(1) drops the space to
                // leave -av a b.
                var argsOnly = rawCmd.Remove(rawCmd.IndexOf(initialExe, StringComparison.Ordinal), initialExe.Length)
                    .TrimStart('"').Substring(1)
                    .TrimStart();
                if (writeSyncFlag && writeSyncFolder != null) {
                    argsOnly = argsOnly.Substring(argsOnly.IndexOf(WriteSync, StringComparison.Ordinal) + WriteSync.Length).TrimStart();
                    // This cut stops at the folder text, so a quoted folder leaves its closing
                    // quote behind. For example, /WriteSync "C:\f" -av a b becomes " -av a b here,
                    // and the next line turns it into -av a b.
                    argsOnly = argsOnly.Substring(argsOnly.IndexOf(writeSyncFolder, StringComparison.Ordinal) + writeSyncFolder.Length).TrimStart();
                    if (argsOnly.StartsWith("\"")) argsOnly = argsOnly.Substring(1).TrimStart();
                    }

                var rsyncExe = @"c:\Program Files\ProfileUnity\Client.NET\RsyncTools\rsync.exe";
                Console.WriteLine($"writeSyncFlag   : {writeSyncFlag}");
                Console.WriteLine("writeSyncFolder : " + writeSyncFolder);
                Console.WriteLine("initial exe     : " + initialExe);
                Console.WriteLine("rawCmd          : " + rawCmd);
                Console.WriteLine("rsyncExe        : " + rsyncExe);
                Console.WriteLine("argsOnly        : " + argsOnly);
                Console.WriteLine("running rysnc.exe...");
                var exitCode = ProcessRun(rsyncExe, argsOnly);
                Console.WriteLine($"exitCode        : {exitCode}");
                // FD.ini is only written after rsync succeeds.
                if (writeSyncFlag && writeSyncFolder != null && exitCode == 0) {
                    Console.WriteLine("writeSyncFlag is TRUE");
                    var syncFlagFile = Path.Combine(writeSyncFolder, "FD.ini");
                    Console.WriteLine("syncFlagFile : " + syncFlagFile);
                    var syncFlagData = Environment.MachineName + "=BACKGROUND " + TimeStamp();
                    Console.WriteLine("syncFlagData : " + syncFlagData);
                    Console.WriteLine("creating syncData...");
                    // Writes key = machine name, value = BACKGROUND plus the time, under section
                    // FileSync.
                    WriteIni(syncFlagFile, Environment.MachineName, "BACKGROUND " + TimeStamp(), "FileSync");
                }

                return exitCode;
            }
            catch (Exception e) {
                Console.WriteLine($"{e}");
                // If the temp variable is unset, the combined path is just the file name, so the
                // log goes to the current directory.
                File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.rysncplus.error.log"), e.ToString());
                return 1;
            }
        }

        private static int ProcessRun(string file, string args) {
            var process = new Process {
                StartInfo = {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    FileName = file,
                    Arguments = args
                }
            };
            // Only standard error is redirected and echoed line by line. Standard output is not
            // redirected.
            process.ErrorDataReceived += (sender, eventArgs) => Console.WriteLine(eventArgs.Data);
            process.Start();
            // Asynchronous reading can only begin after Start.
            process.BeginErrorReadLine();
            process.WaitForExit();
            return process.ExitCode;
        }

        private static string TimeStamp() {
            var lastSaveTime = DateTime.Now;
            // Each part is padded to two digits by keeping the last two characters: month 3 gives
            // "03", month 11 gives "011", which becomes "11". The result reads yyyy/MM/dd HH:mm:ss
            // in local 24-hour time.
            var SaveMM = ("0" + lastSaveTime.Month).Substring(("0" + lastSaveTime.Month).Length - 2);
            var SaveDD = ("0" + lastSaveTime.Day).Substring(("0" + lastSaveTime.Day).Length - 2);
            var SaveYYYY = lastSaveTime.Year.ToString();
            var SaveHours = ("0" + lastSaveTime.Hour).Substring(("0" + lastSaveTime.Hour).Length - 2);
            var SaveMinutes = ("0" + lastSaveTime.Minute).Substring(("0" + lastSaveTime.Minute).Length - 2);
            var SaveSeconds = ("0" + lastSaveTime.Second).Substring(("0" + lastSaveTime.Second).Length - 2);
            var lastSave = SaveYYYY + "/" + SaveMM + "/" + SaveDD + " " + SaveHours + ":" + SaveMinutes + ":" + SaveSeconds;
            Console.WriteLine("Timestamp= " + lastSave);
            return lastSave;
        }

        private static void WriteIni(string filePath, string key, string value, string section = null) {
            WritePrivateProfileString(section, key, value, filePath);
        }
    }
}
