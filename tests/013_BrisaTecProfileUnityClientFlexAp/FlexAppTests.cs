using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.P013
{
    /// <summary>
    /// The FlexApp tool's jobs, each a run of the program. A package's local state lives under
    /// c:\F: W\hash holds the child disk and each user's token (the package as JSON), M\hash is the
    /// child disk's mount folder.
    /// </summary>
    public class FlexAppTests
    {
        private static readonly string Exe = Programs.Path("013_BrisaTecProfileUnityClientFlexAp", "BrisaTec.ProfileUnity.Client.FlexApp.exe");
        private const string User = "S-1-5-21-1001";
        private readonly FlexAppMachine machine = new FlexAppMachine();

        private static string Dir(string root, string hash) => $@"c:\F/{root}/{hash}";

        private static object Package(string hash, string user = User) => new
        {
            ParentDiskFileRemote = $"pkgs/{hash}.vhdx",
            ParentDiskFileHash = hash,
            ParentDiskFileLocal = Dir("W", hash) + "/app.vhdx",
            ChildVhdFile = Dir("W", hash) + "/child-app.vhdx",
            ChildMountDirFile = Dir("W", hash) + "/child-app.mount",
            ChildMountDir = Dir("M", hash),
            BulkMountDir = @"c:\F/M/ini/0",
            IcoFileLocal = Dir("W", hash) + "/app.package.ico",
            XmlFileLocal = Dir("W", hash) + "/app.package.xml",
            UserTokenFile = $"{Dir("W", hash)}/{user}.token"
        };

        /// <summary>A package installed for these users: its child disk mounted (the vhd stand-in's record) and a token each.</summary>
        private void Installed(string hash, params string[] users)
        {
            machine.Write($"c:/F/W/{hash}/child-app.vhdx", $"parent=pkgs/{hash}.vhdx");
            machine.Write($"c:/F/W/{hash}/child-app.vhdx.mounted", Dir("M", hash));
            machine.Write($"c:/F/M/{hash}/mounted.txt", Dir("W", hash) + "/child-app.vhdx");
            foreach (var user in users)
            {
                machine.Write($"c:/F/W/{hash}/{user}.token", JsonConvert.SerializeObject(Package(hash, user)));
            }
        }

        private (int ExitCode, string Output) Run(string arguments) => machine.Run(Exe, arguments, "flexapp");

        private string Log => machine.Read("flexapp.log");

        [Fact]
        public void HelpWritesTheUsageToTheLog()
        {
            Assert.Equal(0, Run("/Help").ExitCode);
            Assert.Contains("Usage    : BrisaTec.ProfileUnity.Client.FlexApp [command] [arguments]", Log);
            Assert.Contains("/Uninstall /Package <path\\to\\my.vhdx>", Log);
        }

        [Fact]
        public void ListPrintsEachInstalledPackageOnceAsJson()
        {
            Installed("aa11", User, "S-1-5-21-1002");
            Installed("bb22", User);

            var run = Run("/List");

            Assert.Equal(0, run.ExitCode);
            var json = JArray.Parse(run.Output.Substring(Regex.Match(run.Output, @"(?m)^\[").Index));
            Assert.Equal(new[] { "aa11", "bb22" }, json.Select(p => (string)p["ParentDiskFileHash"]).OrderBy(h => h));
        }

        [Fact]
        public void InstallReadsTheFileAndStopsAtTheContainerServiceStatus()
        {
            machine.Write("pkgs.json", JsonConvert.SerializeObject(new[] { Package("aa11") }));

            Assert.Equal(1, Run("/Install /File pkgs.json /Clean").ExitCode);

            // /Clean deletes the file before the packages are read from its text.
            Assert.False(File.Exists(machine.File("pkgs.json")));
            // Mono's ServiceController has no status: the install stops at the module's first step.
            Assert.Contains("Start BrisatecContainerService.IsRunning", Log);
            Assert.Contains("NotImplementedException", Log);
        }

        [Fact]
        public void InstallOfAPackageStopsAtTheUsersSidLookup()
        {
            machine.Write("pkgs/app.vhdx", "parent disk");

            Assert.Equal(1, Run("/Install /Package pkgs/app.vhdx").ExitCode);

            // Mono maps no local account name to a SID, which the package's token file is named after.
            Assert.Contains("Start PackageManager.Translate", Log);
            Assert.Contains("IdentityNotMappedException", Log);
        }

        [Fact]
        public void AnUnknownPackageIsReported()
        {
            Assert.Equal(1, Run("/Uninstall /Package pkgs/none.vhdx").ExitCode);
            Assert.Contains("/Package parameter does not exist", Log);
        }

        [Fact]
        public void UninstallReversesUnmountsAndDeletesThePackage()
        {
            Installed("aa11", User);
            machine.Write("pkgs.json", JsonConvert.SerializeObject(new[] { Package("aa11") }));

            Assert.Equal(0, Run("/Uninstall /File pkgs.json").ExitCode);

            Assert.Contains($"/reverse {Dir("M", "aa11")} /force", machine.Read("player.log"));
            Assert.Contains($"/unmount /path {Dir("W", "aa11")}/child-app.vhdx", machine.Read("vhd.log"));
            Assert.False(File.Exists(machine.File("c:/F/M/aa11/mounted.txt")));
            Assert.False(Directory.Exists(machine.File("c:/F/W/aa11")));
        }

        [Fact]
        public void UninstallOfAPackageOthersHoldOnlyRemovesTheUsersToken()
        {
            Installed("aa11", User, "S-1-5-21-1002");
            machine.Write("pkgs.json", JsonConvert.SerializeObject(new[] { Package("aa11") }));

            Assert.Equal(0, Run("/Uninstall /File pkgs.json").ExitCode);

            Assert.False(File.Exists(machine.File($"c:/F/W/aa11/{User}.token")));
            Assert.True(File.Exists(machine.File("c:/F/W/aa11/S-1-5-21-1002.token")));
            Assert.True(File.Exists(machine.File("c:/F/W/aa11/child-app.vhdx")));
            Assert.True(File.Exists(machine.File("c:/F/M/aa11/mounted.txt")));
        }

        [Fact]
        public void ClearCacheDeletesTheCacheOfTheHashOrOfAll()
        {
            machine.Write("c:/F/W/aa11/app.package.xml", "<xml/>");
            machine.Write("c:/F/W/bb22/app.package.xml", "<xml/>");

            Assert.Equal(0, Run("/ClearCache /Hash aa11").ExitCode);
            Assert.False(Directory.Exists(machine.File("c:/F/W/aa11")));
            Assert.True(Directory.Exists(machine.File("c:/F/W/bb22")));

            Assert.Equal(0, Run("/ClearCache").ExitCode);
            Assert.False(Directory.Exists(machine.File("c:/F/W/bb22")));
        }

        [Fact]
        public void ClearShadowCacheDeletesTheCachedFiles()
        {
            machine.Write("c:/diskshadowdata/cache/block1", "1");
            machine.Write("c:/diskshadowdata/cache/block2", "2");

            Assert.Equal(0, Run("/ClearShadowCache").ExitCode);

            Assert.Empty(Directory.GetFiles(machine.File("c:/diskshadowdata/cache")));
        }
    }
}
