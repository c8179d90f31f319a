using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests.P005
{
    /// <summary>
    /// UserInit.exe run as the logon shim, with the client, the splash and the system's UserInit.exe
    /// laid out as scripts that record their start, the trigger stand-in where the client starts
    /// elevated through it, and ProfileUnity's machine settings in a registry of the run's own.
    /// </summary>
    public class UserInitTests
    {
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("005_BrisaTecProfileUnityClientUserIn", "BrisaTec.ProfileUnity.Client.UserInit.exe");
        private string Started => Path.Combine(folder, "started.txt");

        public UserInitTests()
        {
            var recorder = Path.Combine(folder, "recorder.sh");
            // One recorder runs under three names. It appends its own file name and its arguments
            // as a line, so started.txt records which program ran, in order, and with what.
            File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s %s\\n' \"$(basename \"$0\")\" \"$*\" >> \"" + Started + "\"\n");
            Programs.LayOut(folder, @"C:\Program Files\ProfileUnity/Client.NET/BrisaTec.ProfileUnity.Client.exe", recorder);
            Programs.LayOut(folder, @"C:\Program Files\ProfileUnity/Client.NET/BrisaTec.ProfileUnity.Client.Splash.exe", recorder);
            Programs.LayOut(folder, @"C:\Windows\system32\UserInit.exe", recorder);
            Programs.LayOut(folder, @"C:\Program Files\ProfileUnity/FlexApp/brisatec_userapp_trigger64.exe",
                Programs.Path("stubs/userapp_trigger", "brisatec_userapp_trigger64.exe"));
            // MONO_REGISTRY_PATH points at folder/registry, so this is HKLM's profileunity key,
            // with Enabled set to 1 and UserINIPath naming the ini.
            var key = Directory.CreateDirectory(Path.Combine(folder, "registry", "LocalMachine", "software", "renvetor labs", "profileunity")).FullName;
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values><value name=\"Enabled\" type=\"string\">1</value><value name=\"UserINIPath\" type=\"string\">c:\\ini\\user.ini</value></values>");
            Directory.CreateDirectory(Path.Combine(folder, "temp", "ProfileUnity"));
        }

        private string[] Run(string arguments, bool ini = true, string user = "jdoe", int starts = 2)
        {
            // A file literally named c:\ini\user.ini (touch: the test host may run with MONO_IOMAP).
            if (ini) Process.Start("touch", "\"" + Path.Combine(folder, @"c:\ini\user.ini") + "\"").WaitForExit();
            // Both spellings of temp are set, since variable names are case-sensitive here.
            var run = Programs.Run(Exe, arguments, folder, new Dictionary<string, string>
            {
                ["TEMP"] = Path.Combine(folder, "temp"), ["temp"] = Path.Combine(folder, "temp"), ["SystemDrive"] = "C:", ["systemroot"] = @"C:\Windows",
                ["USER"] = user, ["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry")
            });
            Assert.True(run.ExitCode == 0, run.Output);
            // This waits up to 100 × 100 ms, or 10 s, for the expected number of lines, because
            // the started programs may record after the shim has exited.
            for (var i = 0; i < 100 && (!File.Exists(Started) || File.ReadAllLines(Started).Length < starts); i++) Thread.Sleep(100);
            // A further 300 ms lets an unexpected extra start show up in the exact counts the
            // tests check.
            Thread.Sleep(300);
            return File.ReadAllLines(Started);
        }

        /// <summary>
        /// The trailing space is there because more switches follow the ini path.
        /// </summary>
        private const string Client = @"BrisaTec.ProfileUnity.Client.exe /Ini c:\ini\user.ini ";  // as the trigger hands it on
        private const string Splash = "BrisaTec.ProfileUnity.Client.Splash.exe /LogLevel";
        /// <summary>
        /// With no arguments, the recorder's "%s %s" leaves a trailing space: "UserInit.exe ".
        /// </summary>
        private const string Init = "UserInit.exe ";

        private static string[] Without(string[] started, string program) => started.Where(s => !s.StartsWith(program)).ToArray();

        [Fact]
        public void ByDefaultTheSplashAndTheClientRunThenTheSystemsUserInit()
        {
            // Three starts are expected: the splash, the client and the system's UserInit.
            var started = Run("", starts: 3);
            Assert.Contains(started, s => s.StartsWith(Splash));
            // The splash's place in the order is not checked; only the client must come before
            // UserInit.
            var rest = Without(started, Splash);
            Assert.Equal(2, rest.Length);
            Assert.StartsWith(Client, rest[0]);
            Assert.EndsWith(" /Cache /Splash", rest[0]);
            Assert.Equal(Init, rest[1]);
            // The trigger log shows the client was started elevated through it.
            Assert.Contains("/elevate /log", File.ReadAllText(Path.Combine(folder, "temp", "ProfileUnity", "trigger.log")));
        }

        [Fact]
        public void TheSystemsUserInitRunsFirstWhenAsked()
        {
            var rest = Without(Run("/RunClientExeFirst false", starts: 3), Splash);
            Assert.Equal(Init, rest[0]);
            Assert.StartsWith(Client, rest[1]);
        }

        [Fact]
        public void AnExcludedUserGetsOnlyTheSystemsUserInit()
        {
            // defaultuser0 is excluded, so neither the client nor the splash starts.
            Assert.Equal(new[] { Init }, Run("", user: "defaultuser0", starts: 1));
        }

        [Fact]
        public void WithoutIniFilesTheClientRunsWithoutSplashBesideTheSystemsUserInit()
        {
            // Without the ini the client gets /Cache but not /Splash, and no splash starts.
            var started = Run("", ini: false);
            Assert.Equal(2, started.Length);
            Assert.Contains(Init, started);
            Assert.Contains(started, s => s.StartsWith(Client) && s.EndsWith(" /Cache"));
        }
    }
}
