using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.P021
{
    public class ServiceManagerTests
    {
        private const string Exe = "BrisaTec.ProfileUnity.Client.ServiceManager.exe";
        private readonly string _folder = Programs.TempFolder();
        private string _exe = Programs.Path("021_BrisaTecProfileUnityClientServic", Exe);

        /// <summary>A service is installed when its key is in the (test's own) machine registry.</summary>
        private void Install(string service) =>
            Directory.CreateDirectory(Path.Combine(_folder, "registry", "LocalMachine", "system", "currentcontrolset", "services", service.ToLowerInvariant()));

        private (int ExitCode, string Output) Run(string arguments)
        {
            return Programs.Run(_exe, arguments, _folder, new Dictionary<string, string>
            {
                ["MONO_REGISTRY_PATH"] = Path.Combine(_folder, "registry"), ["TEMP"] = Path.Combine(_folder, "temp")
            });
        }

        [Fact]
        public void HelpTellsTheSwitches()
        {
            var (exitCode, output) = Run("/?");

            Assert.Equal(0, exitCode);
            Assert.Contains("exe /ServiceShortName service /Action action", output);
        }

        [Fact]
        public void AServiceNotAllowedIsRefusedBeforeTheServiceManager()
        {
            // cron is installed but not allowed by default; the refusal still exits 0 and never
            // reaches the service manager.
            Install("cron");

            var (exitCode, output) = Run("/ServiceShortName cron /Action Start");

            Assert.Equal(0, exitCode);
            Assert.Contains("serviceShortName cron is not in allowed allowedServiceShortNames", output);
            Assert.DoesNotContain("starting service", output);
        }

        [Fact]
        public void AnActionOtherThanStartStopRestartIsRefused()
        {
            // Actions are case-sensitive: "start" exits 1 where "Start" is accepted.
            var (exitCode, output) = Run("/ServiceShortName Spooler /Action start");

            Assert.Equal(1, exitCode);
            Assert.Contains("invalid action", output);
        }

        [Fact]
        public void StartOfAnInstalledAllowedServiceReachesTheServiceController()
        {
            Install("Spooler");

            var (exitCode, output) = Run("/ServiceShortName Spooler /Action Start");

            Assert.Contains("starting service Spooler...", output);
            // Mono has no service control: ServiceManager.Start stops at ServiceController.Status.
            Assert.Equal(1, exitCode);
            Assert.Contains("ServiceController.get_Status", output);
            Assert.Contains("ServiceManager.Start", output);
        }

        [Fact]
        public void TheAllowedListComesFromTheConfigFileAndAServiceNotInstalledIsReported()
        {
            // A copy of the program whose exe.config allows cron and ssh.
            var app = Path.Combine(_folder, "app");
            Directory.CreateDirectory(app);
            // Every file is copied so the copied exe loads its libraries from beside itself.
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(_exe))) File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            var config = Path.Combine(app, Exe + ".config");
            // The search text must match the shipped config exactly, newline and indentation
            // included. If it does not, Replace changes nothing and ssh stays refused.
            File.WriteAllText(config, File.ReadAllText(config).Replace(
                "<setting name=\"AllowedServiceShortNames\" serializeAs=\"String\">\n        <value />",
                "<setting name=\"AllowedServiceShortNames\" serializeAs=\"String\">\n        <value>cron,ssh</value>"));
            // Later runs start the copy with the edited config.
            _exe = Path.Combine(app, Exe);

            // The command-line list ("nothing") does not replace the config's list: ssh gets past
            // the allow check to the install check.
            var (exitCode, output) = Run("/ServiceShortName ssh /Action Restart /AllowedServiceShortNames nothing");

            Assert.Equal(0, exitCode);
            Assert.Contains("service ssh is not installed.", output);
        }
    }
}
