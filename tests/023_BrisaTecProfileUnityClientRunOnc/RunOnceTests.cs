using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.P023
{
    public class RunOnceTests
    {
        private const string Trigger = @"C:\Program Files\ProfileUnity/FlexApp/brisatec_userapp_trigger64.exe";
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("023_BrisaTecProfileUnityClientRunOnc", "BrisaTec.ProfileUnity.Client.RunOnce.exe");
        private string TriggerLog => Path.Combine(folder, "temp", "ProfileUnity", "trigger.log");

        private (int ExitCode, string Output) Run(string arguments) =>
            Programs.Run(Exe, arguments, folder, new Dictionary<string, string> { ["TEMP"] = Path.Combine(folder, "temp"), ["SystemDrive"] = "C:" });

        [Fact]
        public void StartsTheClientWithTheArgFileThroughTheTriggerElevatedOrNot()
        {
            Programs.LayOut(folder, Trigger, Programs.Path("stubs/userapp_trigger", "brisatec_userapp_trigger64.exe"));

            // The arg file is passed on as named: nothing checks that it is there.
            Assert.Equal(0, Run("/ArgFile \"c:\\My Files\\missing.arg\" /Elevate true").ExitCode);
            Assert.Equal(0, Run("/ArgFile a.arg /LogLevel Info").ExitCode);

            // The trigger runs on after RunOnce exits; a loaded machine may take a while to start it.
            for (var i = 0; i < 600 && (!File.Exists(TriggerLog) || File.ReadAllLines(TriggerLog).Length < 2); i++) Thread.Sleep(100);
            var started = File.ReadAllLines(TriggerLog);
            Assert.Contains($"/elevate /log {Path.GetDirectoryName(TriggerLog)} \"C:\\Program Files\\ProfileUnity/Client.NET/BrisaTec.ProfileUnity.Client.exe\" /ArgFile \"c:\\My Files\\missing.arg\" -> 2", started);
            Assert.Contains($"/deelevate /log {Path.GetDirectoryName(TriggerLog)} \"C:\\Program Files\\ProfileUnity/Client.NET/BrisaTec.ProfileUnity.Client.exe\" /ArgFile a.arg -> 2", started);
        }

        [Fact]
        public void AFailedStartIsLoggedAndExitsOne()
        {
            // No trigger laid out: the start fails inside Main.Run and goes to the run's log.
            var run = Run("/ArgFile a.arg");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("FATAL - Win32Exception", run.Output);

            // Without TEMP the log file has no folder: the kernel is never built and the error
            // goes to prou.net.runonce.error.log in the working folder.
            var noTemp = Programs.Run(Exe, "/ArgFile a.arg", folder, new Dictionary<string, string> { ["TEMP"] = null });
            Assert.Equal(1, noTemp.ExitCode);
            Assert.Contains("ArgumentNullException", File.ReadAllText(Path.Combine(folder, "prou.net.runonce.error.log")));
        }
    }
}
