using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tests.P013
{
    /// <summary>
    /// A working folder laid out as the FlexApp programs see the machine: SystemDrive "c:", TEMP in
    /// the folder, the vhd and player stand-ins under c:\Program Files\ProfileUnity\FlexApp. Under
    /// MONO_IOMAP=all a path built as "c:\F" + "W" is listed as written but opened as "c:/F/W", and
    /// Mono starts "c:\...\vhd.exe" from "c:/.../vhd.exe" after checking the name as written: each
    /// such "c:\X" is a link to the folder c:/X.
    /// </summary>
    internal class FlexAppMachine
    {
        public readonly string Folder = Programs.TempFolder();

        public FlexAppMachine()
        {
            Directory.CreateDirectory(Temp);
            Link(@"c:\F", "c:/F");
            Link(@"c:\diskshadowdata\cache", "c:/diskshadowdata/cache");
            Link(@"c:\Program Files\ProfileUnity", "c:/Program Files/ProfileUnity");
            var tools = Directory.CreateDirectory(Path.Combine(Folder, "c:/Program Files/ProfileUnity/FlexApp")).FullName;
            foreach (var tool in new[] { Programs.Path("stubs/vhd", "vhd.exe"), Programs.Path("stubs/userapp_player", "brisatec_userapp_player64.exe") })
            {
                System.IO.File.Copy(tool, Path.Combine(tools, Path.GetFileName(tool)));
                Shell("chmod", "+x", Path.Combine(tools, Path.GetFileName(tool)));
            }
        }

        public string Temp => Path.Combine(Folder, "tmp");

        /// <summary>The programs' log folder (TEMP\ProfileUnity), where the stand-ins log too.</summary>
        public string LogFolder => Path.Combine(Temp, "ProfileUnity");

        public string File(string relativePath) => Path.Combine(Folder, relativePath);

        public string Read(string fileInLogFolder) => System.IO.File.ReadAllText(Path.Combine(LogFolder, fileInLogFolder));

        public void Write(string relativePath, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File(relativePath)));
            System.IO.File.WriteAllText(File(relativePath), text);
        }

        /// <summary>Starts the program as the README does, in the folder, with its log named log.</summary>
        public (int ExitCode, string Output) Run(string exe, string arguments, string log)
        {
            return Programs.Run(exe, $"{arguments} /LogName {log}", Folder, new Dictionary<string, string>
            {
                ["SystemDrive"] = "c:", ["TEMP"] = Temp, ["Temp"] = Temp
            });
        }

        private void Link(string name, string target)
        {
            Directory.CreateDirectory(Path.Combine(Folder, target));
            Shell("ln", "-s", target, Path.Combine(Folder, name));
        }

        public static void Shell(string command, params string[] args)
        {
            // A backslash closing a quoted argument is doubled, so it doesn't escape the quote.
            var startInfo = new ProcessStartInfo(command, string.Join(" ", Array.ConvertAll(args, a => "\"" + (a.EndsWith("\\") ? a + "\\" : a) + "\""))) { UseShellExecute = false };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
