using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Tests.P003
{
    /// <summary>
    /// The App-V helper as 012's AppvModule starts it. Under Mono every command but help ends where
    /// AppVUtil's constructor creates the App-V COM object by CLSID (the runtime aborts there), so the
    /// user-config rule ReplayWithConfig rests on is checked on its own.
    /// </summary>
    public class AppVTests
    {
        private readonly string folder = Programs.TempFolder();
        private string Exe => Programs.Path("003_BrisaTecProfileUnityClientAppV", "BrisaTec.ProfileUnity.Client.AppV.exe");

        [Fact]
        public void HelpListsTheCommands()
        {
            // Help presses Enter in the console window it attached to (SendKeys): it needs an X display.
            var run = Programs.Run(Exe, "/h", folder);
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("BrisaTec.ProfileUnity.Client.AppV Replay \"<file>\" \"<boolGlobal>\"", run.Output);
        }

        [Fact]
        public void ACommandRunsUpToTheAppVComObject()
        {
            var run = Programs.Run(Exe, "IsEnabled", folder, new System.Collections.Generic.Dictionary<string, string> { ["TEMP"] = folder });
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("AppVUtil:.ctor", run.Output);
        }

        [Fact]
        public void TheUserConfigurationOfADeploymentConfigBecomesAUserConfig()
        {
            var deployment = Path.Combine(folder, "deploy.xml");
            File.WriteAllText(deployment,
                "<DeploymentConfiguration PackageId=\"p1\" DisplayName=\"App\" xmlns=\"http://schemas.microsoft.com/appv/2010/deploymentconfiguration\">" +
                "<UserConfiguration><Subsystems><Shortcuts Enabled=\"true\"/></Subsystems><UserScripts>run</UserScripts></UserConfiguration>" +
                "<MachineConfiguration/></DeploymentConfiguration>");
            var user = Path.Combine(folder, "user.xml");

            Assert.True(AppVConfigExtractor.ExtractUserConfigFromDeploymentConfig(deployment, user));
            XNamespace ns = "http://schemas.microsoft.com/appv/2010/userconfiguration";
            var root = XDocument.Load(user).Root;
            Assert.Equal(ns + "UserConfiguration", root.Name);
            Assert.Equal("p1", (string)root.Attribute("PackageId"));
            Assert.Equal("true", (string)root.Element(ns + "Subsystems").Element(ns + "Shortcuts").Attribute("Enabled"));
            Assert.Equal("run", (string)root.Element(ns + "UserScripts"));
            Assert.Null(root.Element(ns + "MachineConfiguration"));

            // Without a UserConfiguration section (or without the file) nothing is written.
            File.WriteAllText(deployment, "<DeploymentConfiguration xmlns=\"http://schemas.microsoft.com/appv/2010/deploymentconfiguration\"/>");
            Assert.False(AppVConfigExtractor.ExtractUserConfigFromDeploymentConfig(deployment, Path.Combine(folder, "none.xml")));
            Assert.False(AppVConfigExtractor.ExtractUserConfigFromDeploymentConfig(Path.Combine(folder, "missing.xml"), Path.Combine(folder, "none.xml")));
            Assert.False(File.Exists(Path.Combine(folder, "none.xml")));
        }
    }
}
