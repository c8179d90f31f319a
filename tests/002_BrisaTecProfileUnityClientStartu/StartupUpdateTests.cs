using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Tests.P002
{
    /// <summary>Startup.Update.exe copied with its output into an install folder, as the MSI lays it out and starts it.</summary>
    public class Installer
    {
        public readonly string Folder = Programs.TempFolder();
        public string Install => Path.Combine(Folder, "install");
        public string Temp => Path.Combine(Folder, "temp");
        /// <summary>Under Mono Program Files is "", so the destination is ProfileUnity under the working folder.</summary>
        public string Destination => Path.Combine(Folder, "ProfileUnity");
        public string Exe => Path.Combine(Install, "BrisaTec.ProfileUnity.Client.Startup.Update.exe");

        public Installer()
        {
            var output = Path.GetDirectoryName(Programs.Path("002_BrisaTecProfileUnityClientStartu", "x"));
            foreach (var file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(Install, file.Substring(output.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.CreateDirectory(Temp);
        }

        public (int ExitCode, string Log) Run(string exe, string arguments)
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Folder
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["TEMP"] = startInfo.EnvironmentVariables["temp"] = Temp;
            // A registry of the run's own: the uninstall removes the product's keys.
            startInfo.EnvironmentVariables["HOME"] = Temp;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Temp, "registry");
            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                error.Wait();
                var log = Directory.GetFiles(Path.Combine(Temp, "ProfileUnity"), "startup_update_*.log").Single();
                return (process.ExitCode, File.ReadAllText(log));
            }
        }
    }

    public class StartupUpdateTests
    {
        private readonly Installer installer = new Installer();

        [Fact]
        public void DeployCopiesTheRootFilesFromItsFolderThenStopsAtTheTempFoldersAcl()
        {
            foreach (var exe in new[] { "client.exe", "rdpinit.exe", "userinit.exe", "ctxinit.exe" })
                File.WriteAllText(Path.Combine(installer.Install, exe), exe);

            // As 014's custom action starts it: the source is the program's own folder.
            var run = installer.Run(installer.Exe, "/CleanupSource");

            Assert.Equal("client.exe", File.ReadAllText(Path.Combine(installer.Destination, "client.exe")));
            Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(installer.Destination, "version_1.0.0")));
            Assert.True(Directory.Exists(Path.Combine(installer.Destination, "Temp")));
            // Mono has no file ACLs: the job ends there, after ten tries.
            Assert.Contains("FATAL - PlatformNotSupportedException", run.Log);
            Assert.Equal(1, run.ExitCode);
        }

        [Fact]
        public void AMissingSourceFolderIsReported()
        {
            var run = installer.Run(installer.Exe, "/SourcePath missing /LogLevel Info");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("FATAL - DirectoryNotFoundException", run.Log);
            Assert.Contains("sourcePath missing", run.Log);
            Assert.False(Directory.Exists(installer.Destination));
        }

        [Fact]
        public void UninstallRemovesTheClientWithTheStepsTheMsiConfigTurnsOn()
        {
            Directory.CreateDirectory(Path.Combine(installer.Destination, "Elevation"));
            File.WriteAllText(Path.Combine(installer.Destination, "client.exe"), "");
            // 014 writes the MSI's INSTALL_PROFILE into the shipped config this way.
            var config = new XmlDocument();
            config.Load(installer.Exe + ".config");
            config.SelectSingleNode("/configuration/userSettings/BrisaTec.ProfileUnity.Client.Startup.Settings/setting[@name='InstallProfile']/value").InnerText = "Deploy";
            config.Save(installer.Exe + ".config");

            var run = installer.Run(installer.Exe, "/Uninstall /CleanupSource");

            Assert.False(Directory.Exists(installer.Destination));
            Assert.Contains("Start ProfileManager.ReverseDeploy", run.Log);
            Assert.DoesNotContain("InstallFlexAppService ReverseDeploy Skipped", run.Log);
            // The last step hands the folder's removal to a batch file, which only Windows runs.
            Assert.Contains("RMDIR /s /q \"ProfileUnity\"", File.ReadAllText(Path.Combine(installer.Temp, "prouclientcleanup.bat")));
            Assert.Contains("FATAL - Win32Exception", run.Log);
        }
    }
}
