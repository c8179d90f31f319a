using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests.P032
{
    /// <summary>
    /// Logoff.exe run as the logoff script runs it, with the client and shutdown.exe laid out as
    /// scripts that record how they were started, and ProfileUnity's machine settings in a registry
    /// of the run's own (MONO_REGISTRY_PATH).
    /// </summary>
    public class LogoffTests
    {
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("032_Logoff", "BrisaTec.ProfileUnity.Client.Logoff.exe");
        private string Started => Path.Combine(folder, "started.txt");

        public LogoffTests()
        {
            var recorder = Path.Combine(folder, "recorder.sh");
            // Each start appends one line: the name it was started as, then its arguments.
            File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s %s\\n' \"$(basename \"$0\")\" \"$*\" >> \"" + Started + "\"\n");
            Programs.LayOut(folder, @"C:\Program Files\ProfileUnity/Client.NET/BrisaTec.ProfileUnity.Client.exe", recorder);
            // The system folder is empty under Mono, so shutdown.exe is looked up in the working folder.
            Programs.LayOut(folder, "shutdown.exe", recorder);
        }

        private (int ExitCode, string Output) Run(string arguments, string enabled)
        {
            // Mono's file-backed registry keeps each key as a folder under MONO_REGISTRY_PATH,
            // with its values in values.xml.
            var key = Directory.CreateDirectory(Path.Combine(folder, "registry", "LocalMachine", "software", "renvetor labs", "profileunity")).FullName;
            File.WriteAllText(Path.Combine(key, "values.xml"),
                $"<values><value name=\"Enabled\" type=\"string\">{enabled}</value><value name=\"UserINIPath\" type=\"string\">c:\\ini\\user.ini</value></values>");
            return Programs.Run(Exe, arguments, folder, new Dictionary<string, string>
            {
                ["TEMP"] = folder, ["temp"] = folder, ["SystemDrive"] = "C:", ["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry")
            });
        }

        [Fact]
        public void RunsTheClientsLogoffWithTheUsersIniAndNothingElse()
        {
            Assert.Equal(0, Run("", "1").ExitCode);
            // A single line means only the client was started and shutdown.exe was not.
            Assert.Equal(new[] { @"BrisaTec.ProfileUnity.Client.exe /Mode Logoff /Ini c:\ini\user.ini" }, File.ReadAllLines(Started));
        }

        [Fact]
        public void ShutdownOrRestartFollowsTheClientsLogoff()
        {
            Assert.Equal(0, Run("/Shutdown", "1").ExitCode);
            Assert.Equal(0, Run("/Restart", "1").ExitCode);
            var started = File.ReadAllLines(Started);
            Assert.Equal(4, started.Length);
            Assert.Equal("shutdown.exe -s -t 0", started[1]);
            Assert.Equal("shutdown.exe -r -t 0", started[3]);
        }

        [Fact]
        public void ADisabledClientIsNotStartedButTheShutdownStillRuns()
        {
            var run = Run("/Shutdown /LogLevel Debug", "0");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("not enabled, will not run", run.Output);
            Assert.Equal(new[] { "shutdown.exe -s -t 0" }, File.ReadAllLines(Started));
        }
    }
}
