using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.P026
{
    public class ClientServiceTests
    {
        private const string ProfileUnity = @"C:\Program Files\ProfileUnity/";
        private readonly string _folder = Programs.TempFolder();
        private string ClientLog => Path.Combine(_folder, "client.log");

        public ClientServiceTests()
        {
            // The elevation trigger (stubs/userapp_trigger) and a client that writes down its arguments,
            // each under the name Mono looks for and the name it starts.
            var trigger = Programs.Path("stubs/userapp_trigger", "brisatec_userapp_trigger64.exe");
            var client = Path.Combine(_folder, "client.sh");
            // Each start of the client appends one line of its arguments, so ClientLog has one
            // line per invocation.
            File.WriteAllText(client, "#!/bin/sh\necho \"$@\" >> \"" + ClientLog + "\"\n");
            Programs.LayOut(_folder, ProfileUnity + "FlexApp/brisatec_userapp_trigger64.exe", trigger);
            Programs.LayOut(_folder, ProfileUnity + "Client.NET/BrisaTec.ProfileUnity.Client.exe", client);
        }

        /// <summary>The HKLM INIPath value in a machine registry of the test's own (MONO_REGISTRY_PATH).</summary>
        private void SetIniPath(string iniPath)
        {
            var key = Path.Combine(_folder, "registry", "LocalMachine", "software", "renvetor labs", "profileunity");
            Directory.CreateDirectory(key);
            // iniPath goes into the XML unescaped, so it must hold no XML-reserved characters.
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"INIPath\" type=\"string\">" + iniPath + "</value></values>");
        }

        /// <summary>/debug with short waits (the code's own settings, from the command line), then exit.</summary>
        private string RunAndStop()
        {
            // Waits of 200 ms with at most 2 tries keep the INI poll near 400 ms, inside the 5 s
            // the test gives the service. A delay of 0 starts the client at once.
            var startInfo = new ProcessStartInfo("mono", "\"" + Programs.Path("026_BrisaTecProfileUnityClientServic", "BrisaTec.ProfileUnity.Client.Service.exe")
                + "\" /debug /DelayClientExeMs 0 /IniWaitInMs 200 /IniMaxWaits 2")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = _folder };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_folder, "registry");
            startInfo.EnvironmentVariables["TEMP"] = Path.Combine(_folder, "temp");
            startInfo.EnvironmentVariables["SystemDrive"] = "C:";
            using (var process = Process.Start(startInfo))
            {
                // Both streams are read asynchronously before the wait, so a full pipe cannot
                // block the process.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                // A fixed 5 s for start-up and the client launch. "exit" on stdin then ends /debug
                // and runs the stop path.
                Thread.Sleep(5000);
                process.StandardInput.WriteLine("exit");
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                return output.Result + error.Result;
            }
        }

        [Fact]
        public void StartLaunchesTheClientElevatedWithTheMachineIniPath()
        {
            SetIniPath(@"\\srv\ini");

            var log = RunAndStop();

            Assert.Contains("found ini path, continuing", log);
            Assert.Contains("\"C:\\Program Files\\ProfileUnity/Client.NET/BrisaTec.ProfileUnity.Client.exe\" /Ini \"\\\\srv\\ini\" /Cache /InitialLogon", log);
            // The client itself receives only the arguments after its path, as the trigger passes
            // them on.
            Assert.StartsWith("/Ini", File.ReadAllLines(ClientLog)[0]);
            Assert.EndsWith("/Cache /InitialLogon", File.ReadAllLines(ClientLog)[0]);
        }

        [Fact]
        public void WithoutAnIniPathItPollsThenGivesUpAndStopRunsTheLogoffCommand()
        {
            var log = RunAndStop();

            Assert.Contains("ini path was null or empty, waiting (200)", log);
            Assert.Contains("exceeded max waits (2), giving up on finding ini path, will not run client", log);
            // Stop runs the logoff command even though start gave up. With no INI path, /Ini is
            // followed by nothing.
            Assert.Equal(new[] { "/Mode Logoff /Ini /Cache" }, File.ReadAllLines(ClientLog));
        }
    }
}
