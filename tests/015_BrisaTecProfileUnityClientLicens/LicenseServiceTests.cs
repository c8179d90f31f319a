using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BrisaTec.ProfileUnity.Client.License.Service;
using BrisaTec.ProfileUnity.Client.License.Service.Framework;
using BrisaTec.ProfileUnity.Client.License.Service.IoC;
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using Microsoft.Win32;
using Ninject;
using Xunit;

namespace Tests.P015
{
    /// <summary>The licence server stand-in (stubs/LicenseServer) on a free loopback port.</summary>
    public sealed class LicenseServer : IDisposable
    {
        private readonly Process _process;
        public string Url { get; }
        public string Output => _output.ToString();
        private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();

        public LicenseServer()
        {
            Url = "http://127.0.0.1:" + FreePort();
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + Programs.Path("stubs/LicenseServer", "LicenseServer.exe") + "\" " + Url + "/")
            { UseShellExecute = false, RedirectStandardOutput = true });
            var started = new ManualResetEventSlim();
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); started.Set(); };
            _process.BeginOutputReadLine();
            started.Wait(20000);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }

    public class LicenseServiceTests
    {
        private const string Exe = "BrisaTec.ProfileUnity.Client.License.Service.exe";
        private readonly string _folder = Programs.TempFolder();

        /// <summary>
        /// Runs the service's /debug console (a copy of its output folder with a Common.config at
        /// LogLevel Debug), types the lines, and returns its exit code and log.
        /// </summary>
        private (int ExitCode, string Log) Run(string arguments, params string[] lines)
        {
            var app = Path.Combine(_folder, "app");
            Directory.CreateDirectory(app);
            var built = Path.GetDirectoryName(Programs.Path("015_BrisaTecProfileUnityClientLicens", Exe));
            foreach (var file in Directory.GetFiles(built)) File.Copy(file, Path.Combine(app, Path.GetFileName(file)), true);
            File.WriteAllText(Path.Combine(app, "BrisaTec.ProfileUnity.Client.Common.config"),
                "<?xml version=\"1.0\"?><ConfigFile><LogLevel>Debug</LogLevel></ConfigFile>");

            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(app, Exe) + "\" " + arguments)
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = _folder };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["TEMP"] = Path.Combine(_folder, "temp");
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_folder, "registry");
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                Thread.Sleep(3000);
                try
                {
                    foreach (var line in lines.Concat(new[] { "exit" }))
                    {
                        process.StandardInput.WriteLine(line);
                        Thread.Sleep(3000);
                    }
                }
                catch (IOException)
                {
                    // The program ended before reading its input (e.g. /install).
                }
                Assert.True(process.WaitForExit(60000));
                return (process.ExitCode, output.Result + error.Result);
            }
        }

        [Fact]
        public void LoginIsRefusedByTheServerAndTheNotifierIsStartedInTheUsersSession()
        {
            using (var server = new LicenseServer())
            {
                var (exitCode, log) = Run("/debug /c /c:" + server.Url, "login:1");

                Assert.Equal(0, exitCode);
                Assert.Contains("\"Action\":\"login\"", server.Output);
                Assert.Contains("-> refused", server.Output);
                Assert.Contains("Session login attempt was denied. Reason: Login Failed (no licenses available).", log);
                // The notifier is not installed here: its launch is followed up to CreateProcessAsUser.
                Assert.Contains("CreateProcessAsUser failed, error 2: BrisaTec.ProfileUnity.Client.Notification.exe /msg:\"Login Failed (no licenses available).\" /title:\"ProfileUnity - Login\"", log);
            }
        }

        [Fact]
        public void AServerThatDoesNotAnswerIsReportedAndTheLoginDenied()
        {
            var (exitCode, log) = Run("/debug /c /c:http://127.0.0.1:" + LicenseServer.FreePort(), "login:1");

            Assert.Equal(0, exitCode);
            Assert.Contains("license server did not answer", log);
            Assert.Contains("no license server could be contacted", log);
            Assert.Contains("Reason: No ProfileUnity License Server could be contacted, Please contact your system administrator.", log);
        }

        [Fact]
        public void TheNextServerOfTheListAnswersWhenTheFirstIsDown()
        {
            using (var server = new LicenseServer())
            {
                var (_, log) = Run("/debug /c /c:http://127.0.0.1:" + LicenseServer.FreePort() + "," + server.Url, "login:1");

                Assert.Contains("license server did not answer", log);
                Assert.Contains("Reason: Login Failed (no licenses available).", log);
                Assert.DoesNotContain("no license server could be contacted", log);
            }
        }

        [Fact]
        public void InstallReachesTheInstallerWhichMonoLacks()
        {
            var (exitCode, log) = Run("/install");

            Assert.Equal(1, exitCode);
            Assert.Contains("FATAL - NotImplementedException", log);
        }

        [Fact]
        public void LogoffOfADeniedSessionPublishesItsLogout()
        {
            BrisaTec.ProfileUnity.Client.License.Service.Properties.Settings.Default.LogPath = Path.Combine(_folder, "temp");
            using (var server = new LicenseServer())
            {
                // The kernel as Program.Main builds it for a /c connection string.
                var kernel = IoCStartup.Startup();
                kernel.Bind<IMessageManagerClient>().To<MessageManagerClient>().InSingletonScope()
                    .WithConstructorArgument(Tuple.Create(server.Url, string.Empty));
                var client = kernel.Get<IMessageManagerClient>();
                var service = kernel.Get<ILicenseService>();
                service.OnStart(new string[0]);
                var loggedOut = new ManualResetEventSlim();
                LicenseUser logoutFailed = null;
                client.UserLogoutFailed += (s, user) => { logoutFailed = user; loggedOut.Set(); };

                var denied = new LicenseUser { SessionId = 7, UserSid = "S-1-5-21-7", Upn = "ann@corp.example", IsLaptop = false };
                client.PublishLicenseLoginRequest(denied);
                service.OnSessionChange(new SessionChangeEventArgs(SessionSwitchReason.SessionLogoff, 7));

                Assert.True(loggedOut.Wait(20000));
                Assert.Same(denied, logoutFailed);
                Assert.Equal("License does not exist to update.", logoutFailed.Tag);
                // The stand-in's output reaches this process after its answer.
                for (var i = 0; i < 100 && !server.Output.Contains("\"Action\":\"logout\""); i++) Thread.Sleep(100);
                Assert.Contains("\"Action\":\"logout\"", server.Output);
                service.OnStop();
            }
        }
    }
}
