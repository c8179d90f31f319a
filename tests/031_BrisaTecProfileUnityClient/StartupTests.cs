using System.IO;
using System.Linq;
using Xunit;

namespace Tests.P031
{
    public class StartupTests
    {
        private readonly string folder = Programs.TempFolder();

        /// <summary>Startup.exe copied into a folder of its own, with the shared Common.config beside it.</summary>
        private string LayOut(string logLevel)
        {
            var exe = Path.Combine(folder, "BrisaTec.ProfileUnity.Client.Startup.exe");
            File.Copy(Programs.Path("031_BrisaTecProfileUnityClient", "BrisaTec.ProfileUnity.Client.Startup.exe"), exe);
            File.WriteAllText(Path.Combine(folder, "BrisaTec.ProfileUnity.Client.Common.config"),
                $"<ConfigFile><LogLevel>{logLevel}</LogLevel><LogPath>{folder}/logs</LogPath></ConfigFile>");
            return exe;
        }

        [Fact]
        public void AMissingUpdaterIsLoggedAndExitsOne()
        {
            var run = Programs.Run(LayOut("Debug"), "/WaitOnExit false /SourcePath x", folder);

            Assert.Equal(1, run.ExitCode);
            var log = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "logs"), "startup_*.log").Single());
            Assert.Contains("using args: /WaitOnExit false /SourcePath x", log);
            Assert.Contains("FATAL - Win32Exception", log);
        }

        [Fact]
        public void TheSharedConfigsLevelFiltersTheLog()
        {
            // Fatal is the highest level: the header and the Info lines are left out, the failure is not.
            Programs.Run(LayOut("Fatal"), "/WaitOnExit false", folder);

            var log = File.ReadAllLines(Directory.GetFiles(Path.Combine(folder, "logs")).Single());
            Assert.All(log.Where(l => l.StartsWith("20")), l => Assert.Contains(" FATAL - ", l));
            Assert.NotEmpty(log);
        }

        [Fact]
        public void ALogFolderThatCannotBeMadeEndsWithOneAndTheErrorFile()
        {
            var exe = LayOut("Debug");
            File.WriteAllText(Path.Combine(folder, "logs"), ""); // a file where the log folder goes

            var run = Programs.Run(exe, "/WaitOnExit false", folder);

            Assert.Equal(1, run.ExitCode);
            Assert.DoesNotContain("Unhandled Exception", run.Output);
            Assert.Contains("IOException", File.ReadAllText(Path.Combine(folder, "prou.net.startup.error.log")));
        }
    }
}

namespace Tests.P031
{
    public class StartupWithUpdaterTests
    {
        [Fact]
        public void StartsTheUpdaterBesideItWithItsArgumentsAndCleansUp()
        {
            // Both programs in one install folder, as the client ships them.
            var installer = new Tests.P002.Installer();
            var startup = Path.Combine(installer.Install, "BrisaTec.ProfileUnity.Client.Startup.exe");
            File.Copy(Programs.Path("031_BrisaTecProfileUnityClient", "BrisaTec.ProfileUnity.Client.Startup.exe"), startup);
            File.WriteAllText(Path.Combine(installer.Install, "BrisaTec.ProfileUnity.Client.Common.config"),
                $"<ConfigFile><LogPath>{installer.Folder}/logs</LogPath></ConfigFile>");

            var run = installer.Run(startup, "/SourcePath missing /LogLevel Info /WaitOnExit false");

            // The updater got the whole command line and failed; Startup.exe logs that and still ends with 0.
            Assert.Contains("sourcePath missing", run.Log);
            Assert.Equal(0, run.ExitCode);
            var log = File.ReadAllText(Directory.GetFiles(Path.Combine(installer.Folder, "logs")).Single());
            Assert.Contains("launchStartupUpdateExeResult: False", log);
            Assert.Contains("msi installer dir does not exists, will not remove", log);
        }
    }
}
