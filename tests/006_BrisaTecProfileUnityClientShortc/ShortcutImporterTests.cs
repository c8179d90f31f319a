using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IWshRuntimeLibrary;
using Xunit;

namespace Tests.P006
{
    /// <summary>
    /// The program on a layout file written here; powershell.exe is a shell script laid out on PATH that
    /// prints the script it is given (the program writes its output and deletes the script afterwards).
    /// </summary>
    public class ShortcutImporterTests
    {
        private readonly string folder = Programs.TempFolder();

        private (int ExitCode, string Output) Run(string layout)
        {
            var bin = Directory.CreateDirectory(Path.Combine(folder, "bin")).FullName;
            // This writes a fake powershell.exe. It keeps its last argument, the script path, and
            // prints that file, so the script text ends up in the program's output.
            using (var sh = Process.Start("sh", $"-c \"printf '#!/bin/sh\\nfor a; do f=$a; done\\ncat \\\"$f\\\"\\n' > '{bin}/powershell.exe' && chmod +x '{bin}/powershell.exe'\""))
                sh.WaitForExit();
            // The fake powershell.exe goes first on PATH. Mono takes ApplicationData from
            // XDG_CONFIG_HOME, so Start Menu Programs lands under folder/AppData, and LAYOUTDIR
            // fills %LAYOUTDIR% in the layout's link paths.
            return Programs.Run(Programs.Path("006_BrisaTecProfileUnityClientShortc", "BrisaTec.ProfileUnity.Client.ShortcutImporter.exe"),
                "\"" + layout + "\"", folder, new Dictionary<string, string>
                {
                    ["PATH"] = bin + ":" + System.Environment.GetEnvironmentVariable("PATH"),
                    ["temp"] = folder,
                    ["XDG_CONFIG_HOME"] = Path.Combine(folder, "AppData"),
                    ["LAYOUTDIR"] = folder
                });
        }

        [Fact]
        public void WritesTheShortcutAndPinsTheAppAndTheLinksTarget()
        {
            // The folder is created here, and the written shortcut is expected inside it.
            var programs = Directory.CreateDirectory(Path.Combine(folder, "AppData", "Microsoft", "Windows", "Start Menu", "Programs")).FullName;
            var layoutLnk = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(folder, "Notes.lnk"));
            // A space and an apostrophe in the target exercise the quoting of the generated
            // script.
            layoutLnk.TargetPath = "/opt/notes/Bob's notes.exe";
            layoutLnk.Save();
            File.WriteAllText(Path.Combine(folder, "layout.xml"), @"<LayoutModificationTemplate xmlns=""http://schemas.microsoft.com/Start/2014/LayoutModification""
  xmlns:defaultlayout=""http://schemas.microsoft.com/Start/2014/FullDefaultLayout"" xmlns:start=""http://schemas.microsoft.com/Start/2014/StartLayout"">
 <DefaultLayoutOverride><StartLayoutCollection><defaultlayout:StartLayout GroupCellWidth=""6"">
  <start:Group Name=""Office"">
   <start:Tile Size=""2x2"" Column=""0"" Row=""0"" AppUserModelID=""Microsoft.WindowsCalculator_8wekyb3d8bbwe!App"" />
   <start:DesktopApplicationTile Size=""2x2"" Column=""2"" Row=""0"" DesktopApplicationLinkPath=""%LAYOUTDIR%/Notes.lnk"" />
   <start:DesktopApplicationTile Size=""2x2"" Column=""4"" Row=""0"" DesktopApplicationLinkPath=""%LAYOUTDIR%/readme.txt"" />
  </start:Group>
 </defaultlayout:StartLayout></StartLayoutCollection></DefaultLayoutOverride>
</LayoutModificationTemplate>");

            var (exitCode, output) = Run(Path.Combine(folder, "layout.xml"));

            Assert.Equal(0, exitCode);
            // A tile with an AppUserModelID is pinned as an app.
            Assert.Contains("Pin-App 'Microsoft.WindowsCalculator_8wekyb3d8bbwe!App'", output);
            // Inside a single-quoted PowerShell string the apostrophe is doubled, so Bob's becomes
            // Bob''s.
            Assert.Contains("PinLnk '/opt/notes/Bob''s notes.exe'", output);
            // readme.txt is not a shortcut, so it has no target to pin and is reported instead.
            Assert.Contains("readme.txt has no target.", output);
            var written = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(programs, "Notes.lnk"));
            Assert.Equal("/opt/notes/Bob's notes.exe", written.TargetPath);
            // The layout shortcut set no working folder, so the target's folder is used.
            Assert.Equal("/opt/notes", written.WorkingDirectory);
            // The script is gone once the run ends.
            Assert.False(File.Exists(Path.Combine(folder, "PinScript.ps1")));
        }

        [Fact]
        public void TheWrittenShortcutKeepsTheLayoutShortcutsArgumentsAndWorkingFolder()
        {
            var programs = Directory.CreateDirectory(Path.Combine(folder, "AppData", "Microsoft", "Windows", "Start Menu", "Programs")).FullName;
            var layoutLnk = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(folder, "Report.lnk"));
            layoutLnk.TargetPath = "/opt/office/report.exe";
            layoutLnk.Arguments = "/open monthly.rpt";
            layoutLnk.WorkingDirectory = "/srv/reports";
            layoutLnk.Save();
            File.WriteAllText(Path.Combine(folder, "layout.xml"), @"<LayoutModificationTemplate xmlns=""http://schemas.microsoft.com/Start/2014/LayoutModification""
  xmlns:defaultlayout=""http://schemas.microsoft.com/Start/2014/FullDefaultLayout"" xmlns:start=""http://schemas.microsoft.com/Start/2014/StartLayout"">
 <DefaultLayoutOverride><StartLayoutCollection><defaultlayout:StartLayout GroupCellWidth=""6"">
  <start:Group Name=""Office"">
   <start:DesktopApplicationTile Size=""2x2"" Column=""0"" Row=""0"" DesktopApplicationLinkPath=""%LAYOUTDIR%/Report.lnk"" />
  </start:Group>
 </defaultlayout:StartLayout></StartLayoutCollection></DefaultLayoutOverride>
</LayoutModificationTemplate>");

            Assert.Equal(0, Run(Path.Combine(folder, "layout.xml")).ExitCode);
            var written = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(programs, "Report.lnk"));
            Assert.Equal("/opt/office/report.exe", written.TargetPath);
            // Arguments and a working folder set in the layout shortcut are kept, not replaced by
            // the target's folder.
            Assert.Equal("/open monthly.rpt", written.Arguments);
            Assert.Equal("/srv/reports", written.WorkingDirectory);
        }

        [Fact]
        public void AMissingLayoutFileIsReported()
        {
            var (exitCode, output) = Run(Path.Combine(folder, "missing.xml"));

            // A missing layout gives a non-zero exit code, and both the exception's type and the
            // missing path reach the output.
            Assert.NotEqual(0, exitCode);
            Assert.Contains("FileNotFoundException", output);
            Assert.Contains("missing.xml", output);
        }
    }
}
