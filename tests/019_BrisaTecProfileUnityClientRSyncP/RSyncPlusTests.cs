using System.IO;
using Xunit;

namespace Tests.P019
{
    public class RSyncPlusTests
    {
        private static readonly string Exe = Programs.Path("019_BrisaTecProfileUnityClientRSyncP", "BrisaTec.ProfileUnity.Client.RSyncPlus.exe");

        /// <summary>A working folder with the program's drive-letter rsync path laid out, pointing at Debian's rsync.</summary>
        private static string LayOut()
        {
            var work = Programs.TempFolder();
            // Verbatim path, as the program has it built in.
            const string rsync = @"c:\Program Files\ProfileUnity\Client.NET\RsyncTools\rsync.exe";
            var folder = Path.Combine(work, Path.GetDirectoryName(rsync.Replace('\\', '/')));
            Directory.CreateDirectory(folder);
            // Mono looks the name up as written, then starts it with its slashes turned.
            System.Diagnostics.Process.Start("ln", $"-s /usr/bin/rsync \"{Path.Combine(folder, "rsync.exe")}\"").WaitForExit();
            // The second link's name is the whole backslash path as a single file name in the work
            // folder.
            System.Diagnostics.Process.Start("ln", $"-s /usr/bin/rsync \"{Path.Combine(work, rsync)}\"").WaitForExit();
            Directory.CreateDirectory(Path.Combine(work, "src"));
            File.WriteAllText(Path.Combine(work, "src", "a.txt"), "profile");
            return work;
        }

        [Fact]
        public void SyncsAndWritesTheFlagIniOnSuccess()
        {
            var work = LayOut();
            Directory.CreateDirectory(Path.Combine(work, "flag"));
            // "flag" is the folder for FD.ini; the rest goes to rsync unchanged.
            var run = Programs.Run(Exe, "/WriteSync flag -a src/ dst/", work);
            Assert.Equal(0, run.ExitCode);
            Assert.Equal("profile", File.ReadAllText(Path.Combine(work, "dst", "a.txt")));
            var ini = File.ReadAllLines(Path.Combine(work, "flag", "FD.ini"));
            Assert.Equal("[FileSync]", ini[0]);
            // The ini's key is this machine's name.
            Assert.StartsWith(System.Environment.MachineName + "=BACKGROUND ", ini[1]);
        }

        [Fact]
        public void ReturnsRsyncsExitCodeAndWritesNoFlagOnFailure()
        {
            var work = LayOut();
            Directory.CreateDirectory(Path.Combine(work, "flag"));
            var run = Programs.Run(Exe, "/WriteSync flag -a missing/ dst/", work);
            // 23 is rsync's partial-transfer code (the missing source), passed on as the program's
            // exit code.
            Assert.Equal(23, run.ExitCode);
            Assert.False(File.Exists(Path.Combine(work, "flag", "FD.ini")));
        }
    }
}
