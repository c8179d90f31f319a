using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.P016
{
    /// <summary>
    /// The diagnostic program's jobs, each started as its README command does. A run works in the fixed folder
    /// C:\Windows\Temp\DiagnosticTempFolder (laid out under the run's folder: the program names it with a backslash,
    /// Mono's file streams with slashes) and leaves its bundle and log in %TEMP%.
    /// </summary>
    public class DiagnosticTests
    {
        /// <summary>
        /// Each call lays out a fresh folder with its own fake Windows paths and registry, so runs
        /// never share state; the folder is returned so the test can look at what the run left
        /// behind.
        /// </summary>
        private static (int ExitCode, string Output, string Folder) Run(string arguments, string profileListSubKey = null, bool trigger = false, string licenseString = null,
            string runOnceCommand = null)
        {
            var folder = Programs.TempFolder();
            // C:\Windows\Temp must exist before the run, since the program creates
            // DiagnosticTempFolder inside it.
            LayOutFolder(folder, @"C:\Windows\Temp");
            if (trigger)
            {
                // The trigger (stubs/userapp_trigger) where AppPaths looks for it: C:\Program Files\ProfileUnity + /FlexApp.
                LayOutFolder(folder, @"C:\Program Files\ProfileUnity");
                Directory.CreateDirectory(Path.Combine(folder, "C:/Program Files/ProfileUnity/FlexApp"));
                var triggerExe = Path.Combine(folder, "C:/Program Files/ProfileUnity/FlexApp/brisatec_userapp_trigger64.exe");
                // The copy is started with chmod +x so the trigger can be run as a program at its
                // install path.
                Process.Start("cp", "\"" + Programs.Path("stubs/userapp_trigger", "brisatec_userapp_trigger64.exe") + "\" \"" + triggerExe + "\"").WaitForExit();
                Process.Start("chmod", "+x \"" + triggerExe + "\"").WaitForExit();
            }
            // This folder is the run's TEMP; the zip bundle and the trigger's log land here, and
            // the tests search only here.
            Directory.CreateDirectory(Path.Combine(folder, "tmp"));
            if (profileListSubKey != null)
            {
                // The key folders are lower-case, matching the lower-case names Mono's registry
                // uses on disk; values.xml is its per-key value file.
                var key = Path.Combine(folder, "reg/LocalMachine/software/microsoft/windows nt/currentversion/profilelist", profileListSubKey);
                Directory.CreateDirectory(key);
                // The TaskList test expects this C:\Users\x value back in its ProfileImagePath
                // row.
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"ProfileImagePath\" type=\"string\">C:\\Users\\x</value></values>");
            }
            if (licenseString != null)
            {
                var key = Path.Combine(folder, "reg/LocalMachine/software/renvetor labs/profileunity");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"LicenseServerConnectionString\" type=\"string\">" + licenseString + "</value></values>");
            }

            // SystemDrive is "C:" so that paths the program builds from it land on the C: folders
            // laid out above.
            var variables = new Dictionary<string, string>
            {
                ["TEMP"] = Path.Combine(folder, "tmp"), ["MONO_REGISTRY_PATH"] = Path.Combine(folder, "reg"), ["SystemDrive"] = "C:"
            };
            if (runOnceCommand != null)
            {
                // Mono keeps HKEY_CURRENT_USER under $HOME/.mono/registry.
                var key = Path.Combine(folder, "home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/runonce");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Setup\" type=\"string\">" + runOnceCommand + "</value></values>");
                // HOME is set only for a RunOnce entry; other runs keep the ambient HOME.
                variables["HOME"] = Path.Combine(folder, "home");
            }
            // /Silent always goes last; the ForceElevate tests expect it after the caller's own
            // arguments in the child's command line.
            var result = Programs.Run(Exe, arguments + " /Silent", folder, variables);
            return (result.ExitCode, result.Output, folder);
        }

        private static string Exe => Programs.Path("016_BrisaTecProfileUnityClientDiagno", "BrisaTec.ProfileUnity.Client.Diagnostic.exe");

        /// <summary>The folder by its slash name, and its backslash name as a link to it.</summary>
        private static void LayOutFolder(string folder, string windowsPath)
        {
            // The target is relative ("C:/Windows/Temp"). The link sits directly in the folder,
            // because its backslash name holds no slash, so the target resolves inside the folder.
            Directory.CreateDirectory(Path.Combine(folder, windowsPath.Replace('\\', '/')));
            Process.Start("ln", "-s \"" + windowsPath.Replace('\\', '/') + "\" \"" + Path.Combine(folder, windowsPath) + "\"").WaitForExit();
        }

        private static string ReportInBundle(string zipFile, string extension)
        {
            using (var zip = ZipFile.OpenRead(zipFile))
            using (var reader = new StreamReader(zip.Entries.Single(x => x.FullName.StartsWith("Reports/") && x.Name.EndsWith(extension)).Open()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void HelpListsTheCategoriesAndTasks()
        {
            var run = Run("/Help /Elevate false");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Valid Categories", run.Output);
            Assert.Contains("            DomainHealth", run.Output);
            Assert.Contains("            PingLogonServerTask", run.Output);
            // Help ends the run before any bundle is written.
            Assert.Empty(Directory.GetFiles(Path.Combine(run.Folder, "tmp"), "*.zip"));
        }

        [Fact]
        public void CategoryJsonReportHoldsTheCategorysTasksAndIsBundledInTemp()
        {
            var run = Run("/Category domainhealth /Report Json /Elevate false");

            Assert.Equal(0, run.ExitCode);
            // Single: exactly one bundle, named with the BrisaTec_ProfileUnity_Client_Diagnostic_
            // prefix.
            var report = JArray.Parse(ReportInBundle(Directory.GetFiles(Path.Combine(run.Folder, "tmp"), "BrisaTec_ProfileUnity_Client_Diagnostic_*.zip").Single(), ".json"));
            // The category's tasks are reported in this order, and the later indices rely on it.
            Assert.Equal(new[] { "ConnectionStringTask", "PingLogonServerTask", "TracertLogonServerTask", "DomainControllerTask" },
                report.Select(x => (string)x["Name"]));
            // No logon server here: the ping reports it as a failure, and the failed item fails its result and group.
            var ping = report[1];
            Assert.False((bool)ping["Passed"]);
            Assert.Equal("error: server=n/a", (string)ping["Tasks"][0]["Results"][0]["Value"]);
            // The working folder is removed at the end of the run.
            Assert.False(Directory.Exists(Path.Combine(run.Folder, "C:/Windows/Temp/DiagnosticTempFolder")));
        }

        [Fact]
        public void HtmlReportGoesToTheOutputFile()
        {
            // The relative /OutputFile resolves against the run's folder, which is the working
            // directory.
            var run = Run("/Category ProUHealth /Report Html /OutputFile out/bundle.zip /Elevate false");

            Assert.Equal(0, run.ExitCode);
            var html = ReportInBundle(Path.Combine(run.Folder, "out/bundle.zip"), ".html");
            Assert.Contains("<div class=\"panel-heading LicenseFile\">License File", html);
            Assert.Contains("data:image/gif;base64,", html);
            Assert.Contains("\"title\": \"ProfileUnity Health\"", html);
        }

        /// <summary>The report /JsonConsoleOutput writes between the log lines.</summary>
        private static JArray ConsoleReport(string output)
        {
            // The console array starts at the first line opening with "[" and ends at the first
            // line that is exactly "]" at column 0; nested brackets are indented, so they never
            // match. The +2 keeps the "\n]" itself.
            var json = output.Substring(output.IndexOf("\n[") + 1);
            return JArray.Parse(json.Substring(0, json.IndexOf("\n]") + 2));
        }

        /// <summary>The ConnectionStringTask's rows for the registry's licence string, on a port that listens here.</summary>
        private static JToken ConnectionStringRows(bool encrypt)
        {
            // Port 0 lets the OS pick a free port. A listening socket completes the TCP handshake
            // without Accept, so the program's connection test succeeds.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                var licenseString = "https://" + server;
                var run = Run("/Task ConnectionStringTask /Report None /JsonConsoleOutput /Elevate false",
                    licenseString: encrypt ? ProfileUnityAesUtil.EncryptStringToStringAes(licenseString) : licenseString);
                Assert.Equal(0, run.ExitCode);
                var rows = ConsoleReport(run.Output)[0]["Tasks"][0]["Results"];
                Assert.Equal("Licensing Connection String (Registry)", (string)rows[1]["Name"]);
                Assert.True((bool)rows[1]["Passed"]);
                // The row's lines are joined with \r\n, and the encryption flag prints as the
                // bool's "True"/"False".
                Assert.EndsWith("Server " + server + "\r\nIs Connection String Encrypted? " + encrypt + "\r\nReply from " + server + ": Connected Successfully",
                    (string)rows[1]["Value"]);
                return rows;
            }
            finally
            {
                // Stopped even when an assert throws, so the port is not held for later tests.
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectionStringTaskTestsTheRegistryStringWithNoSettingsFile()
        {
            var rows = ConnectionStringRows(true);

            // No client settings file: its row reports no string, and passes.
            Assert.Equal("Licensing Connection String", (string)rows[0]["Name"]);
            Assert.True((bool)rows[0]["Passed"]);
            Assert.Equal("No connection string found for Licensing Connection String", (string)rows[0]["Value"]);
        }

        [Fact]
        public void ConnectionStringTaskTestsAPlainRegistryStringAsItIs()
        {
            ConnectionStringRows(false);
        }

        [Fact]
        public void TaskListRunsJustThoseTasksAndSkipsUnknownNames()
        {
            // The second argument adds a ProfileList subkey named s-1-5-21-1 with ProfileImagePath
            // C:\Users\x.
            var run = Run("/Task CheckRegeditKeyValuesTask,NoSuchTask,licensefiletask /Report None /JsonConsoleOutput /Elevate false", "s-1-5-21-1");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("invalid task name = NoSuchTask", run.Output);
            var report = ConsoleReport(run.Output);
            // Names match regardless of case and come back in their canonical spelling
            // (licensefiletask → LicenseFileTask); unknown names are dropped, and the order given
            // is kept.
            Assert.Equal(new[] { "CheckRegeditKeyValuesTask", "LicenseFileTask" }, report.Select(x => (string)x["Name"]));
            var rows = report[0]["Tasks"][0]["Results"];
            Assert.Contains(rows, x => (string)x["Name"] == @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\s-1-5-21-1\ProfileImagePath"
                                       && (string)x["Value"] == @"C:\Users\x" && (bool)x["Passed"]);
            // A missing key passes only where its check allows it (RunOnce), not for the ProfileUnity key.
            Assert.Contains(rows, x => ((string)x["Name"]).EndsWith(@"\RunOnce") && (bool)x["Passed"]);
            Assert.Contains(rows, x => (string)x["Name"] == @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity" && !(bool)x["Passed"]);
        }

        [Fact]
        public void PendingRunOnceEntryFailsTheRunOnceCheck()
        {
            var run = Run("/Task CheckProURegKeyValuesTask /Report None /JsonConsoleOutput /Elevate false", runOnceCommand: @"C:\setup.exe /finish");

            Assert.Equal(0, run.ExitCode);
            // Tasks[1] is the second task in the group; its rows name the key and value joined
            // with " | ".
            var rows = ConsoleReport(run.Output)[0]["Tasks"][1]["Results"];
            var runOnce = rows.Single(x => (string)x["Name"] == @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion | RunOnce");
            Assert.False((bool)runOnce["Passed"]);
            Assert.Equal(@"C:\setup.exe /finish", (string)runOnce["Value"]);
        }

        [Fact]
        public void AclTaskWithNoIniFilesKeepsItsFileRows()
        {
            var run = Run("/Task PrintACLPermissionsTask /Report None /JsonConsoleOutput /Elevate false");

            Assert.Equal(0, run.ExitCode);
            var group = ConsoleReport(run.Output).Single();
            Assert.Equal("PrintACLPermissionsTask", (string)group["Name"]);
            // No file of these is laid out here: each row reports its path as not found.
            Assert.Equal(new[] { "Regedit", "Regedit32", "USBSTOR" }, group["Tasks"].Single()["Results"].Select(x => (string)x["Name"]));
            Assert.False((bool)group["Passed"]);
        }

        [Fact]
        public void UnknownCategoryIsReportedAndNothingIsBundled()
        {
            var run = Run("/Category Bogus /Report Json /Elevate false");

            Assert.Equal(0, run.ExitCode);
            // This is Enum.Parse's message for an unknown name, caught and logged while the run
            // still exits 0.
            Assert.Contains("The error was 'ArgumentException' 'Requested value 'Bogus' was not found.'", run.Output);
            Assert.Empty(Directory.GetFiles(Path.Combine(run.Folder, "tmp"), "*.zip"));
        }

        [Fact]
        public void ForceElevateRelaunchesItselfThroughTheTrigger()
        {
            var run = Run("/ForceElevate true /Category DomainHealth /Report Json", trigger: true);

            Assert.Equal(0, run.ExitCode);
            var log = Path.Combine(run.Folder, "tmp", "trigger.log");
            // The trigger runs the child on its own, after this run exits; this waits up to 300 ×
            // 200 ms = 60 s for its log.
            for (var i = 0; i < 300 && !File.Exists(log); i++)
                System.Threading.Thread.Sleep(200);
            // The child gets the arguments without the elevation switches, plus /Elevate false.
            Assert.StartsWith("/elevate /log " + Path.Combine(run.Folder, "tmp") + " " + Exe + " /Category DomainHealth /Report Json /Silent /Elevate false -> ",
                File.ReadAllText(log));
        }

        [Fact]
        public void ForceElevateKeepsAnArgumentWithSpacesWhole()
        {
            var run = Run("/ForceElevate true /Category DomainHealth /Report Json /OutputFile \"out dir/bundle.zip\"", trigger: true);

            Assert.Equal(0, run.ExitCode);
            var log = Path.Combine(run.Folder, "tmp", "trigger.log");
            for (var i = 0; i < 300 && !File.Exists(log); i++)
                System.Threading.Thread.Sleep(200);
            // The trigger's log quotes an argument that holds a space.
            Assert.StartsWith("/elevate /log " + Path.Combine(run.Folder, "tmp") + " " + Exe + " /Category DomainHealth /Report Json /OutputFile \"out dir/bundle.zip\" /Silent /Elevate false -> ",
                File.ReadAllText(log));
        }
    }
}
