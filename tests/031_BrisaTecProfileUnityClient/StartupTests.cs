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
            Programs.Run(LayOut("Fatal"), "", folder);

            var log = File.ReadAllLines(Directory.GetFiles(Path.Combine(folder, "logs")).Single());
            Assert.All(log.Where(l => l.StartsWith("20")), l => Assert.Contains(" FATAL - ", l));
            Assert.NotEmpty(log);
        }
    }
}
