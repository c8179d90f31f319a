using System.IO;
using BrisaTec.ProfileUnity.Client.CustomAction;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Tests.P014
{
    /// <summary>The host's part, as msiexec does it: a log, an opened package, the properties of the install.</summary>
    public class CustomActionsTests
    {
        private const string Updater = "BrisaTec.ProfileUnity.Client.Startup.Update.exe";
        private readonly string folder = Programs.TempFolder();
        private string Log => File.ReadAllText(Path.Combine(folder, "install.log"));

        private Session OpenSession(bool withUpdater, params string[] properties)
        {
            Installer.EnableLog(InstallLogModes.Verbose, Path.Combine(folder, "install.log"));
            var session = Installer.OpenPackage(Path.Combine(folder, "ProfileUnityClient.msi"), true);
            session["BrisatecClientInstaller_1_Dir"] = folder + "\\";
            for (int i = 0; i < properties.Length; i += 2) session[properties[i]] = properties[i + 1];
            if (withUpdater)
            {
                File.WriteAllText(Path.Combine(folder, Updater), "");
                File.WriteAllText(Path.Combine(folder, Updater + ".config"), "<configuration><userSettings><BrisaTec.ProfileUnity.Client.Startup.Settings>"
                    + "<setting name=\"UserINIPath\" serializeAs=\"String\"><value /></setting><setting name=\"LicenseServerConnectionString\" serializeAs=\"String\"><value /></setting>"
                    + "</BrisaTec.ProfileUnity.Client.Startup.Settings></userSettings></configuration>");
            }
            return session;
        }

        private string Setting(string name)
        {
            var doc = new System.Xml.XmlDocument { PreserveWhitespace = true };
            doc.Load(Path.Combine(folder, Updater + ".config"));
            return doc.SelectSingleNode($"//setting[@name='{name}']/value").InnerText;
        }

        [Fact]
        public void InstallWritesThePropertiesIntoTheUpdaterConfigAndLaunchesIt()
        {
            using (var session = OpenSession(true, "USERINI", @"\\server\share\user.ini", "LICSTR", "lic=1", "GSCRED", "g"))
            {
                CustomActions.ProfileUnityInstall(session);
            }
            Assert.Equal(@"\\server\share\user.ini", Setting("UserINIPath"));
            Assert.Equal("lic=1", Setting("LicenseServerConnectionString"));
            Assert.Contains("Setting 'GoogleStorageCreds' not found in config, cannot apply property GSCRED", Log);
            // Mono has no WMI: the launch is reached and ends there.
            Assert.Contains($"Command line: \"{Path.Combine(folder, Updater)}\" /CleanupSource", Log);
        }

        [Fact]
        public void OptionsTheMsiDoesNotSetStayEmptyInTheUpdatersShippedConfig()
        {
            using (var session = OpenSession(true, "USERINI", @"\\server\share\user.ini"))
            {
                File.Copy(Programs.Path("002_BrisaTecProfileUnityClientStartu", Updater + ".config"), Path.Combine(folder, Updater + ".config"), true);
                CustomActions.ProfileUnityInstall(session);
            }
            Assert.Equal(@"\\server\share\user.ini", Setting("UserINIPath"));
            // Empty, not an indented pair of tags whose whitespace 002 would take as a value.
            Assert.Equal("", Setting("INIPath"));
            Assert.Equal("", Setting("EnableProUClient"));
        }

        [Fact]
        public void InstallWithoutOptionsLeavesTheConfigAsShipped()
        {
            using (var session = OpenSession(true))
            {
                var shipped = File.ReadAllText(Path.Combine(folder, Updater + ".config"));
                CustomActions.ProfileUnityInstall(session);
                Assert.Equal(shipped, File.ReadAllText(Path.Combine(folder, Updater + ".config")));
            }
        }

        [Fact]
        public void AMissingUpdaterFailsTheInstallButNotTheUninstall()
        {
            using (var session = OpenSession(false))
            {
                Assert.Equal(ActionResult.Failure, CustomActions.ProfileUnityInstall(session));
                Assert.StartsWith("Error: ProfileUnity executable not found", session["PROFILEUNITY_STATUS"]);
                Assert.Equal(ActionResult.Success, CustomActions.ProfileUnityUninstall(session));
                Assert.Equal("Uninstallation completed (files already removed)", session["PROFILEUNITY_STATUS"]);
            }
        }

        [Fact]
        public void UninstallLaunchesTheUpdaterWithUninstall()
        {
            using (var session = OpenSession(true))
            {
                CustomActions.ProfileUnityUninstall(session);
            }
            Assert.Contains($"Command line: \"{Path.Combine(folder, Updater)}\" /Uninstall /CleanupSource", Log);
        }

        [Fact]
        public void NoInstallDirFailsBothActions()
        {
            using (var session = OpenSession(false, "BrisatecClientInstaller_1_Dir", ""))
            {
                Assert.Equal(ActionResult.Failure, CustomActions.ProfileUnityInstall(session));
                Assert.Equal(ActionResult.Failure, CustomActions.ProfileUnityUninstall(session));
            }
        }

        [Fact]
        public void ASilentInstallWithoutAcceptingTheEulaIsBlockedWithItGoesOn()
        {
            using (var session = OpenSession(false, "SETUPEXEDIR", folder, "UILevel", "2"))
            {
                Assert.Equal(ActionResult.Failure, CustomActions.CheckAndExtractEULA(session));
                Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(folder, "EULA.pdf")));
                Assert.Contains("ProfileUnityClient.msi /quiet ACCEPTEULA=\"1\"", File.ReadAllText(Path.Combine(folder, "EULA_REQUIRED.txt")));
                Assert.Contains("Error: ProfileUnity installation requires EULA acceptance.", Log);

                session["ACCEPTEULA"] = "1";
                Assert.Equal(ActionResult.Success, CustomActions.CheckAndExtractEULA(session));
            }
        }

        [Fact]
        public void AFullUiInstallCountsAsAcceptingTheEula()
        {
            using (var session = OpenSession(false, "SETUPEXEDIR", folder, "UILevel", "5"))
            {
                Assert.Equal(ActionResult.Success, CustomActions.CheckAndExtractEULA(session));
                Assert.Equal("1", session["ACCEPTEULA"]);
                Assert.False(File.Exists(Path.Combine(folder, "EULA.pdf")));
            }
        }
    }
}
