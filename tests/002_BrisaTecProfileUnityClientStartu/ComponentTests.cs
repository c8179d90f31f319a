using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using ServiceControllerStatus = System.ServiceProcess.ServiceControllerStatus;
using ServiceStartMode = System.ServiceProcess.ServiceStartMode;
using BrisaTec.ProfileUnity.Client.Startup;
using BrisaTec.ProfileUnity.Client.Startup.Apps;
using BrisaTec.ProfileUnity.Client.Startup.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.Properties;
using BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp;
using BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;
using Microsoft.Win32;
using Ninject;
using Xunit;

namespace Tests.P002
{
    /// <summary>
    /// The components Deploy reaches after the Temp folder's ACL (which Mono can't set), through the program's own kernel.
    /// </summary>
    public class ComponentTests : IDisposable
    {
        private readonly string folder = Programs.TempFolder();
        private readonly string temp = Environment.GetEnvironmentVariable("temp");

        /// <summary>Later tests start programs that read the process's temp and the machine's ProfileUnity values.</summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("temp", temp);
            foreach (var key in new[] { @"SOFTWARE\Renvetor Labs\ProfileUnity", @"Software\Wow6432Node\Renvetor Labs\ProfileUnity" })
                foreach (var name in new[] { "Enabled", "UserINIPath", "INIPath" })
                    Registry.LocalMachine.OpenSubKey(key, true)?.DeleteValue(name, false);
        }

        [Fact]
        public void TheElevationFilesFollowTheAppFlagAndItsServiceTheServiceFlag()
        {
            var source = Directory.CreateDirectory(Path.Combine(folder, "src")).FullName;
            using (var zip = ZipFile.Open(Path.Combine(source, "elevation.zip"), ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("brisatec_elevation_service.xml").Open()))
                    writer.Write("<service><log path=\"x\" /><data path=\"y\" /></service>");
                zip.CreateEntry("brisatec_elevation_service.exe");
            }
            Environment.SetEnvironmentVariable("windir", folder);
            Settings.Default.SourcePath = source;
            Settings.Default.DestinationPath = Path.Combine(folder, "dst");
            Settings.Default.LogPath = folder;
            Settings.Default.ElevationVersion = "7.0";
            Settings.Default.InstallElevation = BrisaTec.ProfileUnity.Client.Startup.InstallFlag.Start;
            Settings.Default.InstallElevation_BrisatecElevationService = BrisaTec.ProfileUnity.Client.Startup.InstallFlag.Deploy;

            // Below Install the service is neither created nor started (sc.exe is not asked).
            Assert.True(IoCStartup.Startup().Get<IElevationManager>().Deploy());

            var elevation = Path.Combine(folder, "dst", "Elevation");
            Assert.Equal("7.0", File.ReadAllText(Path.Combine(elevation, "version_7.0")));
            Assert.Contains($"<log path=\"{Path.Combine(folder, "Temp\\ProfileUnity")}\" />", File.ReadAllText(Path.Combine(elevation, "brisatec_elevation_service.xml")));
        }

        [Fact]
        public void TheInstallerOptionsReachTheRegistryAndCleanupSourceRemovesTheSource()
        {
            var source = Directory.CreateDirectory(Path.Combine(folder, "src")).FullName;
            Environment.SetEnvironmentVariable("temp", folder);
            Settings.Default.SourcePath = source;
            Settings.Default.DestinationPath = Path.Combine(folder, "dst");
            Settings.Default.LogPath = folder;
            // The values 014 writes from the MSI's E, USERINI and SYSINI, and its /CleanupSource.
            Settings.Default.EnableProUClient = "1";
            Settings.Default.UserINIPath = @"\\srv\share\user.ini";
            Settings.Default.INIPath = @"\\srv\share\system.ini";
            Settings.Default.CleanupSource = true;
            var kernel = IoCStartup.Startup();

            // As Deploy ends; the batch file that removes the source only Windows runs.
            kernel.Get<IStandAloneRegSettings>().Install();
            kernel.Get<IStandAloneLogoffScripting>().Install();
            Assert.Throws<Win32Exception>(() => kernel.Get<ISourceCleanup>().Run());

            // The values 005 UserInit and 032 Logoff read.
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity";
            var registry = kernel.Get<IRegistryManager>();
            Assert.Equal("1", registry.GetValue(key, "Enabled"));
            Assert.Equal(@"\\srv\share\user.ini", registry.GetValue(key, "UserINIPath"));
            Assert.Equal(@"\\srv\share\system.ini", registry.GetValue(key, "INIPath"));
            Assert.Contains($"RMDIR /s /q \"{source}\"", File.ReadAllText(Path.Combine(folder, "prousourcecleanup.bat")));
        }

        [Fact]
        public void AFreshContainerServiceInstallBesideThePhotonAgentRegistersTheServiceWithDelayedStart()
        {
            const string services = @"SYSTEM\CurrentControlSet\Services\";
            Settings.Default.SourcePath = folder;
            Settings.Default.DestinationPath = Path.Combine(folder, "dst");
            Settings.Default.LogPath = folder;
            Settings.Default.InstallFlexApp_BrisatecContainerService = InstallFlag.Install;
            Settings.Default.InstallFlexApp_BrisatecContainerService_RunAsServiceAccount = false;
            // VirtFsService.exe registers itself on /install: the stand-in records its arguments and adds the service's key.
            var exe = Path.Combine(folder, "dst", "FlexApp", "ContainerService", Environment.Is64BitOperatingSystem ? "x64" : "x86", "VirtFsService.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" > \"$0.txt\"\nmkdir -p \"$MONO_REGISTRY_PATH/LocalMachine/SYSTEM/CurrentControlSet/Services/BrisatecContainerService\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            var kernel = IoCStartup.Startup();
            kernel.Bind<IServiceInstaller>().To<ServiceInstaller>();
            kernel.Bind<IXmlFileRepair>().To<XmlFileRepair>();
            Registry.LocalMachine.CreateSubKey(services + "PhotonAgent").Dispose();
            try
            {
                kernel.Get<BrisatecContainerService>().Install();

                Assert.Equal("/install", File.Exists(exe + ".txt") ? File.ReadAllText(exe + ".txt").Trim() : null);
                using (var key = Registry.LocalMachine.OpenSubKey(services + "BrisatecContainerService"))
                    Assert.Equal(1, key.GetValue("DelayedAutostart"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(services + "PhotonAgent", false);
                Registry.LocalMachine.DeleteSubKeyTree(services + "BrisatecContainerService", false);
            }
        }

        [Fact]
        public void UpdateServiceCredsStartsAStoppedServiceWhoseAccountIsUnchanged()
        {
            Settings.Default.LogPath = folder;
            var kernel = IoCStartup.Startup();
            var serviceManager = new StoppedLocalSystemService();
            var installer = new ServiceInstaller(serviceManager, null, kernel.Get<IConfigurationManager>(), kernel.Get<ILogManager>());

            // LocalSystem stays LocalSystem, so only the stopped service's branch runs.
            installer.UpdateServiceCreds(new ServiceData { Name = "ProuNetClientService", Retries = 1 }, null, null, null);

            Assert.Equal(ServiceControllerStatus.Running, serviceManager.Status);
        }

        /// <summary>An installed service that runs as LocalSystem and is stopped (Mono has no service control).</summary>
        private class StoppedLocalSystemService : IServiceManager
        {
            public ServiceControllerStatus Status = ServiceControllerStatus.Stopped;
            public void Uninstall(string serviceName, int timeoutInMs, bool stopFirst = true) { }
            public void Install(string serviceName, string displayName, string description, ServiceBootFlag serviceBootFlag, string fileName, string username = null, string password = null) { }
            public bool IsInstalled(string serviceName) => true;
            public void Start(string serviceName, int timeoutInMs) => Status = ServiceControllerStatus.Running;
            public void Stop(string serviceName, int timeoutInMs) => Status = ServiceControllerStatus.Stopped;
            public ServiceControllerStatus GetStatus(string serviceName) => Status;
            public bool WaitForStatus(string serviceName, ServiceControllerStatus status, int timeout) => Status == status;
            public void AssertStatus(string serviceName, ServiceControllerStatus status) { }
            public string RunningAs(string serviceName) => "LocalSystem";
            public void SetStartupType(string serviceName, ServiceStartMode serviceStartMode) { }
            public void SetDelayedStartup(string serviceName, bool set) { }
            public ServiceStartMode GetStartupType(string serviceName) => ServiceStartMode.Automatic;
            public void SetUsernameAndPassword(string serviceName, string username, string password) { }
            public void GetUsernameAndPassword(string serviceName, out string username, out string password) { username = "LocalSystem"; password = null; }
            public string GetUserName(string serviceName) => "LocalSystem";
        }
    }
}
