using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BrisaTec.ProfileUnity.Client;
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Xml;
using BrisaTec.ProfileUnity.Client.IoC;
using Ninject;
using Xunit;

namespace Tests.P012
{
    /// <summary>
    /// What Mono's Windows environment lacks: the user's SID (WindowsIdentity.User throws), which
    /// the job files and the policy name carry, %SystemDrive% (the installed programs' drive,
    /// here a folder "C:\" in the working folder) and %TEMP%; all else is 007's.
    /// </summary>
    public class WindowsComputerInfo : ComputerInfo, IComputerInfo
    {
        public const string UserSid = "S-1-5-21-1-2-3-1001";

        public WindowsComputerInfo(IRegistryManager registryManager, IWmiManager wmiManager) : base(registryManager, wmiManager) { }

        public new string Sid => UserSid;

        public new string EnvironmentSystemDrive => "C:";

        public new string EnvironmentTemp => Path.GetTempPath();
    }

    /// <summary>The container service stand-in (stubs/ContainerService) on localhost:9072/api: the requests it was sent.</summary>
    internal sealed class ContainerService : IDisposable
    {
        private readonly string _file = Path.Combine(Programs.TempFolder(), "requests.log");
        private readonly Process _process;

        public ContainerService()
        {
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{Programs.Path("stubs/ContainerService", "ContainerService.exe")}\" \"{_file}\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            _process.StandardOutput.ReadLine();
        }

        public List<string> Requests => File.Exists(_file) ? File.ReadAllLines(_file).ToList() : new List<string>();

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }

    /// <summary>
    /// The app delivery, virtual disk and app control modules, each from the program's start
    /// (Program.Main and its kernel, with the service manager and SID Mono lacks) on a
    /// configuration laid out here.
    /// </summary>
    [Collection("P012")]
    public class AppsAndDisksTests
    {
        private static IKernel NewKernel()
        {
            var kernel = IoCStartup.Startup();
            kernel.Unbind<IServiceManager>();
            kernel.Bind<IServiceManager>().To<RunningServiceManager>();
            kernel.Unbind<IComputerInfo>();
            kernel.Bind<IComputerInfo>().To<WindowsComputerInfo>();
            return kernel;
        }

        private static readonly IAppPaths AppPaths = Paths();

        private static IAppPaths Paths()
        {
            // The kernel's log manager writes to the configured log folder.
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.LogPath = Path.Combine("p012", "log");
            return NewKernel().Get<IAppPaths>();
        }

        // Runs the client on a configuration of the items, laid out as a file without folders
        // (the paths the client passes on are in Windows form); layered apps in this process.
        // Gives the configuration's name, the exit code and the log.
        private static (string Name, int ExitCode, string Log) Start(string mode, string module, params string[] items)
        {
            return Start(new string[0], mode, module, items);
        }

        private static (string Name, int ExitCode, string Log) Start(string[] switches, string mode, string module, params string[] items)
        {
            var folder = ClientTests.LayOut(ClientTests.Config(items));
            // The installed FlexApp settings file that logon and logoff read.
            Place(AppPaths.BrivoTraExeConfig, "<configuration><userSettings><BrivoTra.Properties.Settings><setting name=\"DiskMode\"><value>Disabled</value></setting></BrivoTra.Properties.Settings></userSettings></configuration>");
            var ini = Path.GetFileName(folder) + ".ini";
            File.Copy(Path.Combine(folder, "ini", "test.ini"), ini);
            Program.Kernel = NewKernel();
            try
            {
                var exitCode = (int)typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[]
                {
                    new[] { "/Ini", ini, "/Mode", mode, "/Module", module, "/AsyncModule", "True", "/PostflightEarlyViaKix", "True", "/LogLevel", "Info", "/LogPath", folder + "/log" }.Concat(switches).ToArray()
                });
                return (Path.GetFileNameWithoutExtension(ini), exitCode, string.Join("\n", Directory.GetFiles(Path.Combine(folder, "log")).Select(File.ReadAllText)));
            }
            finally
            {
                BrisaTec.ProfileUnity.Client.Properties.Settings.Default.AsyncModule = false;
                BrisaTec.ProfileUnity.Client.Properties.Settings.Default.InitialLogon = false;
            }
        }

        private static string Run(string mode, string module, params string[] items)
        {
            var result = Start(mode, module, items);
            Assert.True(result.ExitCode == 0, result.Log);
            return result.Name;
        }

        // A program at the path that records its arguments in the file and ends with 0.
        private static void Recorder(string windowsPath, string record)
        {
            var script = Path.Combine(Programs.TempFolder(), "recorder");
            File.WriteAllText(script, $"#!/bin/sh\necho \"$@\" >> \"{record}\"\n");
            Programs.LayOut(Environment.CurrentDirectory, windowsPath, script);
        }

        // An installed file at its Windows path; also in the form with backslashes only, where
        // Mono's XML reader, which takes the name as a URI, looks.
        private static void Place(string windowsPath, string text)
        {
            foreach (var path in new[] { windowsPath, windowsPath.Replace('/', '\\') })
            {
                if (path.Contains("/")) Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text);
            }
        }

        private static string JobFile(string name)
        {
            return Path.Combine(AppPaths.CmdServiceDataPath, name + "_" + Environment.UserDomainName + "_" + Environment.UserName + ".CmdService.xml");
        }

        [Fact]
        public void TriggerPointsLogon_WritesTheJobFileTheCmdServiceReads()
        {
            Directory.CreateDirectory(AppPaths.CmdServiceDataPath);

            var name = Run("Logon", "TriggerPoints",
                "$scriptstart_triggerpoint_1 = \"1\", \"SessionUnlock\", \"Printers\", \"\", \"0\", \"5\", \"\"",
                "$scriptstart_triggerpoint_2 = \"2\", \"SessionLock\", \"Drives\", \"\", \"0\", \"0\", \"\"");

            var job = XmlSerialization.Get<List<CommandLineJob>>(JobFile(name)).Single();
            Assert.Equal(EventType.SessionUnlock, job.EventType);
            Assert.Equal(5, job.DelayInSeconds);
            Assert.Equal(WindowsComputerInfo.UserSid, job.Sid);
            Assert.Equal("\"" + AppPaths.BrisatecUserAppTriggerExe + "\"", job.CommandLineExe.Single());
            Assert.Contains("//Module Printers //Mode GPOConfigure,Support", job.CommandLineArgs.Single());
        }
    
        [Fact]
        public void TriggerPointsLogoff_RemovesTheUsersJobFilesButTheDisksAndRunsTheLayeredAppPointsAtOnce()
        {
            Directory.CreateDirectory(AppPaths.CmdServiceDataPath);
            var folder = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(folder);
            var record = Path.Combine(folder, "trigger.txt");
            Recorder(AppPaths.BrisatecUserAppTriggerExe, record);
            var old = JobFile("old" + Guid.NewGuid().ToString("N"));
            var disks = JobFile("old" + Guid.NewGuid().ToString("N") + "_VirtualDisk");
            File.WriteAllText(old, "");
            File.WriteAllText(disks, "");

            var result = Start("Logoff", "TriggerPoints",
                "$scriptstart_triggerpoint_1 = \"1\", \"SessionUnlock\", \"FlexAppClient\", \"\", \"0\", \"0\", \"\"",
                "$scriptstart_triggerpoint_2 = \"1\", \"SessionUnlock\", \"Printers\", \"\", \"0\", \"0\", \"\"");

            Assert.False(File.Exists(old), result.Log);
            Assert.True(File.Exists(disks));
            Assert.True(File.Exists(record), result.Log);
            var call = Assert.Single(File.ReadAllLines(record));
            Assert.Contains("//Module FlexAppDIA //Mode GPOLogOff,Support", call);
        }

        [Fact]
        public void AppRestrictionsLogon_CloaksTheHiddenApplicationsInTheContainerService()
        {
            using (var service = new ContainerService())
            {
                Run("Logon", "AppRestrictions",
                    "$scriptstart_apprestriction_1 = \"1\", \"Deny\", \"Equals\", \"C:\\Tools\\hidden.exe\", \"1\", \"\"",
                    "$scriptstart_apprestriction_2 = \"1\", \"Deny\", \"Equals\", \"C:\\Tools\\shown.exe\", \"0\", \"\"",
                    "$scriptstart_apprestriction_3 = \"2\", \"Deny\", \"Equals\", \"C:\\Tools\\filtered.exe\", \"1\", \"\"");

                var request = Assert.Single(service.Requests);
                Assert.StartsWith("POST /api/cloakspecs ", request);
                Assert.Contains("hidden.exe", request);
            }
        }

        [Fact]
        public void AppRestrictionsLogoff_DeletesTheUsersPolicyFileAndDecloaksTheSession()
        {
            Directory.CreateDirectory(AppPaths.AppRestrictionDataPath);
            var policy = Path.Combine(AppPaths.AppRestrictionDataPath, Environment.UserName + "_" + WindowsComputerInfo.UserSid + ".pol");
            File.WriteAllText(policy, "<configuration />");
            // The product's tool that writes the user's hive out at the end of the logoff.
            Recorder(Path.Combine(AppPaths.ProfileUnityToolsPath, "flusher.exe"), Path.GetFullPath(Path.Combine("p012", "flusher.txt")));

            using (var service = new ContainerService())
            {
                Run("Logoff", "AppRestrictions",
                    "$scriptstart_apprestriction_1 = \"1\", \"Deny\", \"Equals\", \"C:\\Tools\\hidden.exe\", \"1\", \"\"");

                Assert.False(File.Exists(policy));
                Assert.Equal(2, service.Requests.Count);
                Assert.StartsWith("DELETE /api/cloakspecs ", service.Requests[0]);
                Assert.Contains("hidden.exe", service.Requests[0]);
                Assert.StartsWith("DELETE /api/cloakspecs?sessionId=", service.Requests[1]);
            }
        }

        [Fact]
        public void ElevationLogon_WritesTheRulesBeforeTheDefaultsIntoTheServicePolicy()
        {
            Directory.CreateDirectory(AppPaths.ElevationDataPath);
            File.WriteAllText(AppPaths.BrisatecElevationServiceXml, "<configuration version=\"1.0\"><log path=\"C:\\logs\" level=\"debug\" /><activemonitor enabled=\"true\" /><policy><whitelist /><blacklist /></policy></configuration>");
            // The elevation service is on already, so the user app module that runs first leaves it.
            Place(AppPaths.BrisatecUserAppXml, "<configuration><elevation enabled=\"1\" /></configuration>");
            File.WriteAllText(AppPaths.DefaultBrisatecElevationServiceXml, "<configuration version=\"1.0\"><log /><activemonitor /><policy><whitelist><path signed=\"Default Signer\" /></whitelist><blacklist /></policy></configuration>");

            Run("Logon", "PrivilegeElevation",
                "$scriptstart_elevation_1 = \"1\", \"Allow\", \"Equals\", \"C:\\Tools\\setup.exe\"",
                "$scriptstart_elevation_2 = \"1\", \"Deny\", \"EndsWith\", \"bad.exe\"",
                "$scriptstart_elevation_3 = \"2\", \"Allow\", \"Equals\", \"C:\\Tools\\filtered.exe\"");

            var policy = System.Xml.Linq.XDocument.Parse(File.ReadAllText(AppPaths.BrisatecElevationServiceXml)).Root;
            Assert.Equal("debug", (string)policy.Element("log").Attribute("level"));
            Assert.Equal(new[] { @"C:\Tools\setup.exe", null }, policy.Element("policy").Element("whitelist").Elements("path").Select(x => (string)x.Attribute("equals")));
            Assert.Equal("Default Signer", (string)policy.Element("policy").Element("whitelist").Elements("path").Last().Attribute("signed"));
            Assert.Equal(@"bad\.exe", (string)policy.Element("policy").Element("blacklist").Element("path").Attribute("endswith"));
        }

        [Fact]
        public void VirtualDisksLogon_MountsTheDiskWithTheVhdToolAndWritesItsJob()
        {
            Programs.LayOut(Environment.CurrentDirectory, AppPaths.VhdExe, Programs.Path(Path.Combine("stubs", "vhd"), "vhd.exe"));
            Directory.CreateDirectory(AppPaths.CmdServiceDataPath);
            var folder = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(folder);
            var disk = Path.Combine(folder, "user.vhdx");
            File.WriteAllText(disk, "disk");
            var mount = Path.Combine(folder, "mnt");

            var name = Run("Logon", "VirtualDisks",
                "$scriptstart_virtual_disk_field = \"filter_id\", \"virtual_disk_mount_location\", \"virtual_disk_drive_letter\", \"virtual_disk_mount_path\", \"virtual_disk_storage_type\", \"virtual_disk_path\", \"virtual_disk_max_size\", \"virtual_disk_compression\", \"virtual_disk_type\"",
                $"$scriptstart_virtual_disk_1 = \"1\", \"Path\", \"\", \"{mount}\", \"Local\", \"{disk}\", \"1\", \"0\", \"\"",
                $"$scriptstart_virtual_disk_2 = \"2\", \"Path\", \"\", \"{mount}2\", \"Local\", \"{disk}\", \"1\", \"0\", \"\"");

            Assert.Equal(disk, File.ReadAllText(Path.Combine(mount, "mounted.txt")));
            Assert.False(Directory.Exists(mount + "2"));
            var job = XmlSerialization.Get<List<CommandLineJob>>(JobFile(name + "_VirtualDisk")).Single();
            Assert.Equal(JobType.VirtualDisk, job.JobType);
            Assert.Equal(disk, job.ParentPath);
            Assert.Equal(mount, job.MountPath);
        }
    
        [Fact]
        public void MsixLogoff_RemovesThePackagesTheLogonAdded()
        {
            // A configuration with layered apps has the logoff start the vhd tool's FlexDisk wait;
            // the logoff ends with the flusher on the user's registry.
            Programs.LayOut(Environment.CurrentDirectory, AppPaths.VhdExe, Programs.Path(Path.Combine("stubs", "vhd"), "vhd.exe"));
            Recorder(Path.Combine(AppPaths.ProfileUnityToolsPath, "flusher.exe"), Path.GetFullPath(Path.Combine("p012", "flusher.txt")));
            var (name, items) = LogonTests.MsixPackage();
            Run("Logon", "MsixApps", items);
            Assert.Contains(new Windows.Management.Deployment.PackageManager().FindPackagesForUser(""), x => x.Id.Name == name);

            Run("Logoff", "MsixApps", items);

            Assert.DoesNotContain(new Windows.Management.Deployment.PackageManager().FindPackagesForUser(""), x => x.Id.Name == name);
        }

        [Fact]
        public void FlexAppDiaLogon_HandsTheFilteredPackagesToTheFlexAppManagersUpToTheUsersSidLookup()
        {
            var folder = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(folder);
            var package = Path.Combine(folder, "app.vhdx");
            File.WriteAllText(package, "parent disk");

            var result = Start("Logon", "FlexAppDIA",
                "$scriptstart_flexappdia_settings_1 = \"1\", \"\", \"0\"",
                $"$scriptstart_flexappdia_package_ids_1 = \"{Guid.NewGuid()}\"",
                "$scriptstart_flexappdia_diff_paths_1 = \"\"",
                $"$scriptstart_flexappdia_package_vhds_1 = \"{package}\"");

            // 013's package manager maps the user's account to its SID (NTAccount.Translate),
            // which Mono cannot, before any disk is mounted or played.
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("IdentityNotMappedException", result.Log);
            Assert.Contains("FlexApp.PackageManager.TranslateP", result.Log);
        }

        [Fact]
        public void AppvLogon_PublishesThePackagesWithTheAppvHelper()
        {
            var folder = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(folder);
            var record = Path.Combine(folder, "appv.txt");
            Recorder(AppPaths.ProfileUnityNetAppVExe, record);
            var package = Path.Combine(folder, "app.appv");
            File.WriteAllText(package, "package");

            Run("Logon", "AppVApps",
                "$scriptstart_appvapp_field = \"filter_id\", \"appvapp_path\", \"appvapp_action\", \"appvapp_localcacheoverridepath\"",
                $"$scriptstart_appvapp_1 = \"1\", \"{package}\", \"Network\", \"\"",
                $"$scriptstart_appvapp_2 = \"2\", \"{package}.filtered\", \"Network\", \"\"");

            var calls = File.ReadAllLines(record);
            Assert.StartsWith("IsEnabled ", calls[0]);
            Assert.Single(calls, x => x.StartsWith("ReplayWithConfig "));
            Assert.Contains(calls, x => x.StartsWith($"ReplayWithConfig {package} False"));
        }

        [Fact]
        public void FlexAppOneLogon_ChecksThePackageWithTheContainerServiceAndStartsItToLayer()
        {
            var folder = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(folder);
            var record = Path.Combine(folder, "fa1.txt");
            var package = Path.Combine(folder, "app.exe");
            Recorder(package, record);
            // No client service runs as this user, so the package starts de-elevated through the trigger.
            Programs.LayOut(Environment.CurrentDirectory, AppPaths.BrisatecUserAppTriggerExe, Programs.Path("stubs/userapp_trigger", "brisatec_userapp_trigger64.exe"));

            using (var service = new ContainerService())
            {
                Run("Logon", "FlexAppOnes",
                    "$scriptstart_flexappone_field = \"filter_id\", \"flexappone_path\", \"flexappone_action\", \"flexappone_click_to_layer\", \"flexappone_debug\", \"flexappone_local_cache_path_override\", \"flexappone_other_command_line_options\"",
                    $"$scriptstart_flexappone_1 = \"1\", \"{package}\", \"\", \"0\", \"0\", \"\", \"\"",
                    $"$scriptstart_flexappone_2 = \"2\", \"{folder}/filtered.exe\", \"\", \"0\", \"0\", \"\", \"\"");

                Assert.Contains(service.Requests, x => x.StartsWith("POST /api/bundles/check ") && x.Contains("app.exe"));
            }
            // The layering runs without the client waiting for it.
            for (var i = 0; i < 100 && !File.Exists(record); i++) System.Threading.Thread.Sleep(100);
            Assert.StartsWith("--ctl", File.ReadAllText(record));
        }

        [Fact]
        public void FlexAppOneLogon_StartsThePackageDeelevatedThroughTheTriggerWhenTheClientServiceIsNotTheUser()
        {
            var folder = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(folder);
            var record = Path.Combine(folder, "trigger.txt");
            var package = Path.Combine(folder, "app.exe");
            File.WriteAllText(package, "");
            Recorder(AppPaths.BrisatecUserAppTriggerExe, record);

            // No client service is installed, so it does not run as this user.
            using (new ContainerService())
            {
                Run("Logon", "FlexAppOnes",
                    "$scriptstart_flexappone_field = \"filter_id\", \"flexappone_path\", \"flexappone_action\", \"flexappone_click_to_layer\", \"flexappone_debug\", \"flexappone_local_cache_path_override\", \"flexappone_other_command_line_options\"",
                    $"$scriptstart_flexappone_1 = \"1\", \"{package}\", \"\", \"0\", \"0\", \"\", \"\"");
            }
            for (var i = 0; i < 100 && !File.Exists(record); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(record));
            var call = File.ReadAllText(record);
            Assert.StartsWith("/deelevate ", call);
            Assert.Contains(package + " --ctl", call);
        }
    
        // Runs the action with the Windows service of the name installed (its key in HKLM).
        private static void WithService(string name, Action action)
        {
            var key = @"SYSTEM\CurrentControlSet\Services\" + name;
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key).Dispose();
            try { action(); }
            finally { Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key, false); }
        }

        [Fact]
        public void AppstreamLogon_StopsAtTheUsersSidLookupWhenTheAgentIsInstalled()
        {
            using (var service = new ContainerService())
                WithService("PhotonAgent", () =>
                {
                    var result = Start("Logon", "AppstreamApps",
                        "$scriptstart_appstreamapp_field = \"filter_id\", \"appstreamapp_name\", \"appstreamapp_target\", \"appstreamapp_target_arguments\", \"appstreamapp_start_folder\", \"appstreamapp_icon_file\", \"appstreamapp_icon_index\"",
                        "$scriptstart_appstreamapp_1 = \"1\", \"Notes\", \"C:\\Tools\\notes.exe\", \"\", \"\", \"\", \"0\"");

                    // The session's app entry carries the user's SID, which Mono cannot map
                    // (NTAccount.Translate), so nothing reaches the container service.
                    Assert.Equal(1, result.ExitCode);
                    Assert.Contains("could not retrieve sid, error IdentityNotMappedException", result.Log);
                    Assert.Empty(service.Requests);
                });
        }

        [Fact]
        public void UserAppXmlLogon_RestartsTheUserAppServiceWhileElevationIsOff()
        {
            // Windows' cmd.exe, which the program starts by name: one in the working folder (Mono
            // looks there first) records its arguments.
            var record = Path.GetFullPath("cmd.exe.txt");
            Recorder("cmd.exe", record);
            Place(AppPaths.BrisatecUserAppXml, "<configuration><elevation enabled=\"0\" /></configuration>");

            var log = "";
            try
            {
                WithService("lwluserapp", () => log = Start("Logon", "PrivilegeElevation,AppRestrictions",
                    "$scriptstart_apprestriction_1 = \"1\", \"Deny\", \"Equals\", \"C:\\Tools\\app.exe\", \"0\", \"\"").Log);
                for (var i = 0; i < 100 && !(File.Exists(record) && File.ReadAllText(record).Contains("lwluserapp")); i++) System.Threading.Thread.Sleep(100);
            }
            finally
            {
                File.Delete("cmd.exe");
            }
            Assert.True(File.Exists(record), log);
            Assert.Contains("/c sc stop lwluserapp && sc start lwluserapp", File.ReadAllLines(record));
        }

        [Fact]
        public void MiscWorkOnInitialLogon_StartsTheFlexDiskToolForADiskConfigurationAndSetsTheSessionValues()
        {
            Programs.LayOut(Environment.CurrentDirectory, AppPaths.VhdExe, Programs.Path(Path.Combine("stubs", "vhd"), "vhd.exe"));
            const string policies = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
            Microsoft.Win32.Registry.SetValue(policies, "DelayedDesktopSwitchTimeout", 1);

            // A disk item counts whether or not its filter lets it through (this one's does not).
            var result = Start(new[] { "/InitialLogon", "True" }, "Logon", "VirtualDisks",
                "$scriptstart_virtual_disk_field = \"filter_id\", \"virtual_disk_mount_location\", \"virtual_disk_drive_letter\", \"virtual_disk_mount_path\", \"virtual_disk_storage_type\", \"virtual_disk_path\", \"virtual_disk_max_size\", \"virtual_disk_compression\", \"virtual_disk_type\"",
                "$scriptstart_virtual_disk_1 = \"2\", \"Path\", \"\", \"mnt\", \"Local\", \"user.vhdx\", \"1\", \"0\", \"\"");

            Assert.True(result.ExitCode == 0, result.Log);
            Assert.Contains("/flexdisk /log", result.Log);
            Assert.Null(Microsoft.Win32.Registry.GetValue(policies, "DelayedDesktopSwitchTimeout", null));
            Assert.Equal(1, Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Policies\System", "HideLogoffScripts", null));
        }

        [Fact]
        public void TriggerPointsLogon_WritesAJobForEachTimingThoughTheirNumbersAddUpAlike()
        {
            Directory.CreateDirectory(AppPaths.CmdServiceDataPath);

            // SessionUnlock (8) at once and SessionLock (7) after a second.
            var name = Run("Logon", "TriggerPoints",
                "$scriptstart_triggerpoint_1 = \"1\", \"SessionUnlock\", \"Printers\", \"\", \"0\", \"0\", \"\"",
                "$scriptstart_triggerpoint_2 = \"1\", \"SessionLock\", \"Drives\", \"\", \"0\", \"1\", \"\"");

            var jobs = XmlSerialization.Get<List<CommandLineJob>>(JobFile(name));
            Assert.Equal(new[] { "SessionUnlock 0", "SessionLock 1" }, jobs.Select(x => x.EventType + " " + x.DelayInSeconds));
        }
    }
}
