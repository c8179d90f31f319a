using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.IoC;
using Microsoft.Win32;
using Ninject;
using Xunit;

namespace Tests.P012
{
    /// <summary>
    /// The client's jobs from its start (Program.Main and the kernel it builds) on configuration
    /// files laid out here. The program keeps its settings and kernel in statics, so the tests of
    /// this class run one at a time.
    /// </summary>
    [Collection("P012")]
    public class ClientTests
    {
        private const string Exe = "BrisaTec.ProfileUnity.Client.exe";

        // Configuration text of the legacy format: header lines and global settings, then filters and items.
        internal static readonly string[] Header =
        {
            "; test configuration", "; laid out by the tests", ";", "; Test configuration", "; Comment: test",
            "$scriptstart_global_field = \"enable_require_group\", \"require_group_name\"",
            "$scriptstart_global_0 = \"0\", \"\", \"0\", \"0\", \"0\", \"0\", \"Lzma\", \"\", \"1\"",
        };

        // Two filters (1 matches every user: "user is not nosuchuser"; 2 matches no user) and the items.
        internal static string Config(params string[] items)
        {
            // Lines are joined with \r\n and ended with one. The per-filter lines come once per
            // id, in filter_id order, so the first filter_name, filter_type, filter_match and
            // filter_value lines belong to filter 1.
            return string.Join("\r\n", Header.Concat(new[]
            {
                "$scriptstart_filter_id = \"1\", \"2\"",
                "$scriptstart_filter_name = \"Everyone\"", "$scriptstart_filter_name = \"Nobody\"",
                "$scriptstart_filter_aggregate = \"0\", \"0\"",
                "$scriptstart_filter_type = \"3\"", "$scriptstart_filter_type = \"3\"",
                "$scriptstart_filter_match = \"1\"", "$scriptstart_filter_match = \"0\"",
                "$scriptstart_filter_value = \"nosuchuser\"", "$scriptstart_filter_value = \"nosuchuser\"",
            }).Concat(items)) + "\r\n";
        }

        /// <summary>
        /// Column names for the item lines that follow, in order. In registry items the third
        /// value, process_action_post_login, is 1 for items left to the post-flight pass.
        /// </summary>
        internal const string RegistryField = "$scriptstart_registry_field = \"filter_id\", \"registry_action\", \"process_action_post_login\", \"registry_hive\", \"registry_key\", \"registry_type\", \"registry_value\", \"registry_data\", \"registry_notes\"";
        internal const string WindowsField = "$scriptstart_windows_field = \"filter_id\", \"rename_my_computer\", \"rename_network_places\", \"windows_wallpaper\", \"windows_wallpaper_style\", \"command_prompt_here\", \"tab_auto_complete\", \"desktop_cleanup\", \"remove_shortcut_prefix\", \"windows_personal_menus\", \"windows_sort_menu\", \"volume\", \"caps_lock\", \"num_lock\", \"scroll_lock\", \"user_installed_fonts\", \"system_installed_fonts\", \"user_file_associations\", \"mapped_drive_refresh\", \"desktop_refresh\", \"restart_spooler\", \"printer_refresh\"";
        internal const string VarsField = "$scriptstart_vars_field = \"filter_id\", \"variable\", \"value\", \"variable_type\"";

        /// <summary>
        /// A working folder under the current one (the program reads a leading '/' as a switch,
        /// so paths are given relative), with the configuration folder "ini" and the installed
        /// FlexApp settings file the logoff reads under %SystemDrive%.
        /// </summary>
        internal static string LayOut(string config)
        {
            // A fresh GUID per call keeps each run's configuration and log apart.
            var folder = Path.Combine("p012", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "ini"));
            File.WriteAllText(Path.Combine(folder, "ini", "test.ini"), config);
            // Under folder/c, the same place Environment points %SystemDrive% to, so the spawned
            // client finds the FlexApp settings there.
            var flexApp = Path.Combine(Path.GetFullPath(folder), "c", "Program Files", "ProfileUnity", "FlexApp");
            Directory.CreateDirectory(flexApp);
            File.WriteAllText(Path.Combine(flexApp, "BrivoTra.exe.config"),
                "<configuration><userSettings><BrivoTra.Properties.Settings><setting name=\"DiskMode\"><value>Disabled</value></setting></BrivoTra.Properties.Settings></userSettings></configuration>");
            return folder;
        }

        internal static Dictionary<string, string> Environment(string folder)
        {
            // HOME and TEMP inside the run folder keep Mono's per-user registry and temp files per
            // run. UserRegistryValue reads from that HOME.
            var full = Path.GetFullPath(folder);
            Directory.CreateDirectory(Path.Combine(full, "home"));
            Directory.CreateDirectory(Path.Combine(full, "temp"));
            return new Dictionary<string, string>
            {
                ["HOME"] = Path.Combine(full, "home"),
                ["TEMP"] = Path.Combine(full, "temp"),
                ["SystemDrive"] = Path.Combine(full, "c"),
                ["LOCALAPPDATA"] = null
            };
        }

        internal static (int ExitCode, string Output) Run(string folder, string arguments)
        {
            // The working folder is the run folder, so relative switches such as /Ini ini and
            // /LogPath log resolve inside it.
            return Programs.Run(Programs.Path("012_BrisaTecProfileUnityClient", Exe), arguments, Path.GetFullPath(folder), Environment(folder));
        }

        internal static string UserRegistryValue(string folder, string key, string name)
        {
            // Mono's file-based registry under the run's HOME keeps the key lower-cased with '/'
            // separators, e.g. Software\P012 →
            // home/.mono/registry/CurrentUser/software/p012/values.xml.
            var file = Path.Combine(Path.GetFullPath(folder), "home", ".mono", "registry", "CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            // Null when the key was never written. It is also null below when the value is absent.
            if (!File.Exists(file)) return null;
            var value = System.Xml.Linq.XDocument.Load(file).Root.Elements("value").FirstOrDefault(x => (string)x.Attribute("name") == name);
            return value?.Value;
        }

        [Fact]
        public void Postflight_WritesTheRegistryValuesOfTheItemsTheFiltersLetThrough()
        {
            // Both items have 1 as the post-login flag, so the post-flight mode writes them. Item
            // 2 is on filter 2 and is skipped.
            var folder = LayOut(Config(RegistryField,
                "$scriptstart_registry_1 = \"1\", \"0\", \"1\", \"4\", \"Software\\P012\", \"4\", \"Applied\", \"yes\", \"\"",
                "$scriptstart_registry_2 = \"2\", \"0\", \"1\", \"4\", \"Software\\P012\", \"4\", \"Filtered\", \"no\", \"\""));

            var result = Run(folder, "/Ini ini /Mode Postflight /Module Registry /LogLevel Info /LogPath log");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal("yes", UserRegistryValue(folder, @"Software\P012", "Applied"));
            Assert.Null(UserRegistryValue(folder, @"Software\P012", "Filtered"));
        }

        [Fact]
        public void Postflight_ReportsAnEntraFilterWithoutSecretAndAppliesTheOtherItems()
        {
            // Filter 2 ("Nobody") made an Entra group rule (79), with no filter_secret line.
            var folder = LayOut(Config(RegistryField,
                "$scriptstart_registry_1 = \"1\", \"0\", \"1\", \"4\", \"Software\\P012\", \"4\", \"Applied\", \"yes\", \"\"",
                "$scriptstart_registry_2 = \"2\", \"0\", \"1\", \"4\", \"Software\\P012\", \"4\", \"Entra\", \"yes\", \"\"")
                .Replace("$scriptstart_filter_type = \"3\"\r\n$scriptstart_filter_match", "$scriptstart_filter_type = \"79\"\r\n$scriptstart_filter_match"));

            // Only the second filter_type line is followed by a filter_match line, so the Replace
            // above changed filter 2's type to 79 alone. The missing secret must not stop item 1
            // on filter 1.
            var result = Run(folder, "/Ini ini /Mode Postflight /Module Registry /LogLevel Info /LogPath log");

            Assert.Contains("is missing the filter_secret for Filter name Nobody", result.Output);
            Assert.Equal("yes", UserRegistryValue(folder, @"Software\P012", "Applied"));
            Assert.Null(UserRegistryValue(folder, @"Software\P012", "Entra"));
        }

        [Fact]
        public void Logon_AppliesTheItemsAndItsPostflightPassThroughTheTrigger()
        {
            // Items 1 and 2 have post-login 0 and are applied in the logon itself. Item 3 has 1
            // and is written only by the post-flight pass the trigger starts.
            var folder = LayOut(Config(RegistryField,
                "$scriptstart_registry_1 = \"1\", \"0\", \"0\", \"4\", \"Software\\P012\", \"4\", \"Applied\", \"yes\", \"\"",
                "$scriptstart_registry_2 = \"2\", \"0\", \"0\", \"4\", \"Software\\P012\", \"4\", \"Filtered\", \"no\", \"\"",
                "$scriptstart_registry_3 = \"1\", \"0\", \"1\", \"4\", \"Software\\P012\", \"4\", \"Later\", \"yes\", \"\""));
            // The configuration as a name without folders: the post-flight pass gets its path in Windows form.
            File.Copy(Path.Combine(folder, "ini", "test.ini"), Path.Combine(folder, "test.ini"));
            Programs.LayOut(folder, @"c\Program Files\ProfileUnity/FlexApp/brisatec_userapp_trigger64.exe", Programs.Path("stubs/userapp_trigger", "brisatec_userapp_trigger64.exe"));

            var result = Run(folder, "/Ini test.ini /Mode Logon /LogLevel Info");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Equal("yes", UserRegistryValue(folder, @"Software\P012", "Applied"));
            Assert.Null(UserRegistryValue(folder, @"Software\P012", "Filtered"));
            // The trigger notes the pass's exit code once it has ended; the logon has closed the pass's output by then.
            var trigger = Path.Combine(folder, "temp", "ProfileUnity", "trigger.log");
            // Polls up to 60 s (600 × 100 ms) for the "->" the trigger writes when the pass ends.
            for (var i = 0; i < 600 && !(File.Exists(trigger) && File.ReadAllText(trigger).Contains("->")); i++) System.Threading.Thread.Sleep(100);
            Assert.EndsWith("-> 0", File.ReadAllText(trigger).Trim());
            Assert.Equal("yes", UserRegistryValue(folder, @"Software\P012", "Later"));
        }

        [Fact]
        public void Logoff_KeepsTheLockKeysOfTheWindowsOptions()
        {
            // Values 13 and 14, caps_lock and num_lock, are 1. Every other option is off or empty.
            var folder = LayOut(Config(WindowsField,
                "$scriptstart_windows_1 = \"1\", \"\", \"\", \"\", \"0\", \"0\", \"0\", \"0\", \"0\", \"0\", \"0\", \"0\", \"1\", \"1\", \"0\", \"0\", \"0\", \"0\", \"0\", \"0\", \"0\", \"0\""));

            var result = Run(folder, "/Ini ini /Mode Logoff /Module WindowsOptions /LogLevel Info /LogPath log");

            // Caps Lock (1) and Num Lock (2). The logoff then flushes the user's registry by the
            // user's SID, which Mono cannot give (WindowsIdentity.User), and ends there.
            Assert.Equal("3", UserRegistryValue(folder, @"Control Panel\Keyboard", "InitialKeyboardIndicators"));
            Assert.Contains("ComputerInfo.get_Sid", result.Output);
        }

        [Fact]
        public void ArgFileNamingAMissingFile_EndsWithZeroAndDoesNothing()
        {
            var folder = LayOut(Config());

            // A missing arg file is reported and skipped, not treated as an error, so the exit
            // code is 0.
            var result = Run(folder, "/ArgFile missing.arg /LogLevel Info /LogPath log");

            Assert.True(result.ExitCode == 0, result.Output);
            Assert.Contains("WILL NOT PROCESS", result.Output);
        }
    }
}

namespace Tests.P012
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.ServiceProcess;
    using BrisaTec.ProfileUnity.Client;
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
    using BrisaTec.ProfileUnity.Client.IoC;
    using Microsoft.Win32;
    using Ninject;
    using Xunit;

    /// <summary>
    /// Mono has no service control manager (ServiceController.Status throws), so the app delivery
    /// modules' check of the container service reads Running from this one; all else is 007's.
    /// </summary>
    public class RunningServiceManager : ServiceManager, IServiceManager
    {
        public RunningServiceManager(ILogManager logManager, IRegistryManager registryManager, ICommandLineManager commandLineManager)
            : base(logManager, registryManager, commandLineManager) { }

        /// <summary>
        /// IServiceManager is listed again on this class, so interface calls get this GetStatus.
        /// Callers typed as ServiceManager still get the base one.
        /// </summary>
        public new ServiceControllerStatus GetStatus(string serviceName) => ServiceControllerStatus.Running;
    }

    [Collection("P012")]
    public class LogonTests
    {
        /// <summary>
        /// Main is not public. An exception inside it arrives as TargetInvocationException and
        /// fails the test.
        /// </summary>
        private static int Main(string[] args)
        {
            return (int)typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        // A logon of the configuration items for one module, from the program's start and its
        // kernel.
        private static string Logon(string module, params string[] items)
        {
            return Logon(new string[0], module, items);
        }

        internal static string Logon(string[] switches, string module, string[] items)
        {
            var folder = ClientTests.LayOut(ClientTests.Config(items));
            // The program's kernel as built, without the swaps AppsAndDisksTests makes.
            Program.Kernel = IoCStartup.Startup();
            // The post-flight arg file carries the configuration path with backslashes (Windows
            // form), so the configuration file is given by a name without folders.
            var ini = Path.GetFileName(folder) + ".ini";
            // Copied into the current folder, where the run folder's GUID name keeps it unique.
            File.Copy(Path.Combine(folder, "ini", "test.ini"), ini);

            try
            {
                Assert.Equal(0, Main(new[] { "/Ini", ini, "/Mode", "Logon", "/Module", module, "/PostflightEarlyViaKix", "True", "/AsyncModule", "False",
                    "/LogLevel", "Info", "/LogPath", folder + "/log" }.Concat(switches).ToArray()));
            }
            finally
            {
                // The switches are mapped onto the program's static settings.
                BrisaTec.ProfileUnity.Client.Properties.Settings.Default.SuppressErrors = false;
            }
            return folder;
        }

        // Registry items: "Applied" now, "Filtered" never, "Later" in the post-flight pass, which
        // /PostflightEarlyViaKix leaves to an arg file named in the registry.
        private static string Logon(string key)
        {
            return Logon("Registry", ClientTests.RegistryField,
                $"$scriptstart_registry_1 = \"1\", \"0\", \"0\", \"4\", \"{key}\", \"4\", \"Applied\", \"yes\", \"\"",
                $"$scriptstart_registry_2 = \"2\", \"0\", \"0\", \"4\", \"{key}\", \"4\", \"Filtered\", \"no\", \"\"",
                $"$scriptstart_registry_3 = \"1\", \"0\", \"1\", \"4\", \"{key}\", \"4\", \"Later\", \"yes\", \"\"");
        }

        [Fact]
        public void Logon_WritesTheIniValuesTheFiltersLetThrough()
        {
            var file = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N") + ".ini"));

            Logon("INIFiles",
                $"$scriptstart_ini_1 = \"1\", \"0\", \"{file}\", \"Main\", \"Applied\", \"yes\"",
                $"$scriptstart_ini_2 = \"2\", \"0\", \"{file}\", \"Main\", \"Filtered\", \"no\"");

            var text = File.ReadAllText(file);
            Assert.Contains("[Main]", text);
            Assert.Contains("Applied=yes", text);
            Assert.DoesNotContain("Filtered", text);
        }

        [Fact]
        public void Logon_CreatesTheShortcutsTheFiltersLetThrough()
        {
            var name = "P012-" + Guid.NewGuid().ToString("N");
            var desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // The module puts shortcuts only into folders that exist.
            Directory.CreateDirectory(desktop);
            const string field = "$scriptstart_shortcuts_field = \"filter_id\", \"shortcut_type\", \"shortcut_action\", \"process_action_post_login\", \"shortcut_overwrite\", \"shortcut_name\", \"shortcut_location\", \"shortcut_target\", \"shortcut_target_arguments\", \"shortcut_start_folder\", \"shortcut_icon_file\", \"shortcut_icon_index\", \"pinned_location\", \"window_style\"";

            Logon("Shortcuts", field,
                $"$scriptstart_shortcuts_1 = \"1\", \"0\", \"0\", \"0\", \"1\", \"{name}\", \"0\", \"C:\\Tools\\app.exe\", \"-x\", \"\", \"\", \"0\", \"0\", \"0\"",
                $"$scriptstart_shortcuts_2 = \"2\", \"0\", \"0\", \"0\", \"1\", \"{name}-filtered\", \"0\", \"C:\\Tools\\app.exe\", \"\", \"\", \"\", \"0\", \"0\", \"0\"");

            var link = Path.Combine(desktop, name + ".lnk");
            try
            {
                Assert.True(File.Exists(link));
                Assert.False(File.Exists(Path.Combine(desktop, name + "-filtered.lnk")));
            }
            finally
            {
                // The shortcut lands on the real desktop, so it is removed to keep runs from
                // piling up.
                if (File.Exists(link)) File.Delete(link);
            }
        }

        [Fact]
        public void Logon_SetsTheProxyAndAppendsToTheUserPath()
        {
            // A unique folder per run, so EndsWith cannot match what an earlier run appended to
            // the user path.
            var path = @"C:\P012\" + Guid.NewGuid().ToString("N");

            Logon("InternetProxy,Path",
                "$scriptstart_proxy_1 = \"1\", \"0\", \"0\", \"\", \"1\", \"proxy.example\", \"8080\", \"1\", \"*.local\"",
                $"$scriptstart_path_1 = \"1\", \"0\", \"{path}\"");

            const string settings = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            Assert.Equal("proxy.example:8080", Registry.GetValue(settings, "ProxyServer", null));
            // The bypass list gains ";<local>", so "*.local" becomes "*.local;<local>".
            Assert.Equal("*.local;<local>", Registry.GetValue(settings, "ProxyOverride", null));
            Assert.EndsWith(path, (string)Registry.GetValue(@"HKEY_CURRENT_USER\Environment", "Path", ""));
        }

        // An MSIX package file, named otherwise than its package, and the configuration items of
        // it for every user; gives the package's name.
        internal static (string Name, string[] Items) MsixPackage()
        {
            var name = "P012.App" + Guid.NewGuid().ToString("N");
            // The file is named by a GUID, unlike the package's own name, so the module must take
            // the identity from the manifest.
            var package = Path.GetFullPath(Path.Combine("p012", Guid.NewGuid().ToString("N") + ".msix"));
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            using (var zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("AppxManifest.xml").Open()))
                writer.Write($"<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\"><Identity Name=\"{name}\" Publisher=\"CN=P012\" Version=\"1.2.3.4\" ProcessorArchitecture=\"x64\" /></Package>");
            return (name, new[] { "$scriptstart_msixapp_field = \"filter_id\", \"msixapp_path\", \"msixapp_action\", \"msixapp_localcacheoverridepath\"", $"$scriptstart_msixapp_1 = \"1\", \"{package}\", \"0\", \"\"" });
        }

        [Fact]
        public void Logon_AddsTheMsixPackagesTheFiltersLetThrough()
        {
            var (name, items) = MsixPackage();

            // The layered apps run in the client's async child pass (/AsyncModule True), which the
            // logon starts for them.
            Logon(new[] { "/AsyncModule", "True" }, "MsixApps", items);

            Assert.Contains(new Windows.Management.Deployment.PackageManager().FindPackagesForUser(""), x => x.Id.Name == name && x.Id.Version.Build == 3);
        }

        [Fact]
        public void Logon_SetsTheUserVariablesTheFiltersLetThrough()
        {
            var name = "P012_" + Guid.NewGuid().ToString("N");

            Logon("EnvironmentVariables", ClientTests.VarsField,
                $"$scriptstart_vars_1 = \"1\", \"{name}\", \"hello\", \"0\"",
                $"$scriptstart_vars_2 = \"2\", \"{name}_FILTERED\", \"no\", \"0\"");

            Assert.Equal("hello", Registry.GetValue(@"HKEY_CURRENT_USER\Environment", name, null));
            Assert.Null(Registry.GetValue(@"HKEY_CURRENT_USER\Environment", name + "_FILTERED", null));
        }

        [Fact]
        public void Logon_WritesTheItemsTheFiltersLetThroughAndLeavesThePostflightToAnArgFile()
        {
            var key = @"HKEY_CURRENT_USER\Software\P012\" + Guid.NewGuid().ToString("N");

            // The key without its hive prefix. Hive 4 in the items writes under HKEY_CURRENT_USER,
            // where the asserts read.
            Logon(key.Substring(@"HKEY_CURRENT_USER\".Length));

            Assert.Equal("yes", Registry.GetValue(key, "Applied", null));
            Assert.Null(Registry.GetValue(key, "Filtered", null));
            Assert.Null(Registry.GetValue(key, "Later", null));
            Assert.Contains("/ArgFile", (string)Registry.GetValue(PostFlightManager.EarlyKeyName, PostFlightManager.EarlyKeyValueName, ""));
        }

        [Fact]
        public void ArgFileWrittenByThePostflightManager_RunsThePostflightPassAndIsDeleted()
        {
            var key = @"HKEY_CURRENT_USER\Software\P012\" + Guid.NewGuid().ToString("N");
            Logon(key.Substring(@"HKEY_CURRENT_USER\".Length));
            var command = (string)Registry.GetValue(PostFlightManager.EarlyKeyName, PostFlightManager.EarlyKeyValueName, "");
            // Splitting on quotes: for "exe" /ArgFile "path" the pieces are empty, exe, /ArgFile
            // and path. Index 3 is therefore the second quoted string, the arg file.
            var argFile = command.Split('"')[3];

            // Only /ArgFile is given, yet the pass writes "Later", so its settings come from the
            // file.
            Assert.Equal(0, Main(new[] { "/ArgFile", argFile }));

            Assert.Equal("yes", Registry.GetValue(key, "Later", null));
            Assert.False(File.Exists(argFile));
        }
    }
}

namespace Tests.P012
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using BrisaTec.ProfileUnity.Client;
    using BrisaTec.ProfileUnity.Client.Common.Model;
    using BrisaTec.ProfileUnity.Client.IoC;
    using BrisaTec.ProfileUnity.Client.Module;
    using Ninject;
    using Xunit;

    /// <summary>
    /// Reading the configuration and deciding the filters, as ConfigureComputer calls them from
    /// the program's kernel.
    /// </summary>
    [Collection("P012")]
    public class ConfigurationTests
    {
        /// <summary>
        /// One kernel for the whole class. Its log path is set before it is built.
        /// </summary>
        private static readonly IKernel Kernel = NewKernel();

        private static IKernel NewKernel()
        {
            // The kernel's log manager writes to the configured log folder.
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.LogPath = System.IO.Path.Combine("p012", "log");
            return IoCStartup.Startup();
        }

        [Fact]
        public void ConfigManager_ReadsEverySectionOfAPlainConfigurationFile()
        {
            var folder = ClientTests.LayOut(ClientTests.Config(ClientTests.VarsField,
                "$scriptstart_vars_1 = \"1\", \"A\", \"1\", \"0\"",
                "$scriptstart_vars_2 = \"2\", \"B\", \"2\", \"0\"",
                ClientTests.RegistryField,
                "$scriptstart_registry_1 = \"1\", \"0\", \"0\", \"4\", \"Software\\X\", \"4\", \"V\", \"D\", \"\""));

            // The reader parses only the sections of the modules the run is limited to: all here.
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.Module = "";
            var configuration = Kernel.Get<IConfigManager>().GetConfigurations(System.IO.Path.Combine(folder, "ini")).Single().Configuration;

            Assert.Equal(new[] { "Everyone", "Nobody" }, configuration.Filters.Select(x => x.Name));
            Assert.Equal(new[] { "A", "B" }, configuration.EnvironmentVariables.Select(x => x.Variable));
            Assert.Equal("Nobody", configuration.EnvironmentVariables[1].Filter.Name);
            Assert.Equal(RegistryHiveType.CurrentUser, configuration.Registries.Single().Hive);
            Assert.Equal("test.ini", configuration.FileName);
        }

        [Fact]
        public void ConfigManager_ReadsTheSecondaryCopyOfAnUnreachableConfigurationFile()
        {
            var folder = System.IO.Path.GetFullPath(ClientTests.LayOut(ClientTests.Config(ClientTests.VarsField,
                "$scriptstart_vars_1 = \"1\", \"A\", \"1\", \"0\"")));
            // The share "gone" is unreachable; its rule names the folder "ini" as its secondary.
            const string key = @"Software\Renvetor Labs\ProfileUnity";
            // Rule format: the unreachable primary, '>', then the secondary folder.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key).SetValue("SecondaryPaths", System.IO.Path.Combine(folder, "gone") + ">" + System.IO.Path.Combine(folder, "ini"));
            var secondaryPath = Kernel.Get<BrisaTec.ProfileUnity.Client.Common.ISecondaryPath>();
            // Cleared before and after, so cached lookups from an earlier test or from this rule
            // do not leak.
            secondaryPath.ClearCache();
            try
            {
                BrisaTec.ProfileUnity.Client.Properties.Settings.Default.Module = "";
                var configuration = Kernel.Get<IConfigManager>().GetConfigurations(System.IO.Path.Combine(folder, "gone", "test.ini")).Single().Configuration;

                Assert.Equal(new[] { "A" }, configuration.EnvironmentVariables.Select(x => x.Variable));
                Assert.Equal(System.IO.Path.Combine(folder, "ini", "test.ini"), configuration.FileNameAndPath);
            }
            finally
            {
                // OpenSubKey gives null if the key is gone, hence the ?. operator. Passing false
                // keeps DeleteValue from throwing on a missing value.
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key, true)?.DeleteValue("SecondaryPaths", false);
                secondaryPath.ClearCache();
            }
        }

        [Fact]
        public void Kernel_IsBuiltForOneLogWhenNoRequestedModuleIsKnown()
        {
            // Module names match case-sensitively, so "registry" leaves the module list empty.
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.Module = "registry";
            BrisaTec.ProfileUnity.Client.Properties.Settings.Default.OneLog = true;
            try
            {
                Assert.NotNull(IoCStartup.Startup().Get<IConfigManager>());
            }
            finally
            {
                BrisaTec.ProfileUnity.Client.Properties.Settings.Default.Module = "";
                BrisaTec.ProfileUnity.Client.Properties.Settings.Default.OneLog = false;
            }
        }

        private static Filter Filter(FilterConditionType type, FilterMatchType match, string value)
        {
            // One rule under a new Guid id. RuleAggregate is left at its default.
            return new Filter { Id = System.Guid.NewGuid().ToString(), FilterRules = new List<FilterRule> { new FilterRule { ConditionType = type, MatchType = match, Value = value } } };
        }

        [Fact]
        public void FilterManager_LetsThroughOnlyTheRulesThatMatchThisUserAndMachine()
        {
            var filterManager = Kernel.Get<IFilterManager>();
            var user = Filter(FilterConditionType.Username, FilterMatchType.Is, System.Environment.UserName);
            var otherUser = Filter(FilterConditionType.Username, FilterMatchType.Is, "nosuchuser");
            // The first letter of this machine's name, so BeginsWith matches here. Substring(0, 1)
            // needs a non-empty name.
            var machine = Filter(FilterConditionType.ComputerName, FilterMatchType.BeginsWith, System.Environment.MachineName.Substring(0, 1));
            // The rules of otherUser and user together. Or needs one to match and And needs both,
            // so "either" passes and "both" fails.
            var either = new Filter { Id = "either", RuleAggregate = FilterRuleAggregateType.Or, FilterRules = otherUser.FilterRules.Concat(user.FilterRules).ToList() };
            var both = new Filter { Id = "both", RuleAggregate = FilterRuleAggregateType.And, FilterRules = otherUser.FilterRules.Concat(user.FilterRules).ToList() };
            filterManager.EvaluateAll(new List<Filter> { user, otherUser, machine, either, both });

            Assert.True(filterManager.Process(user));
            Assert.False(filterManager.Process(otherUser));
            Assert.True(filterManager.Process(machine));
            Assert.True(filterManager.Process(either));
            Assert.False(filterManager.Process(both));
            // An item with no filter applies.
            Assert.True(filterManager.Process(null));
        }

        [Fact]
        public void FilterManager_RejectsMalformedAndUnevaluableRules()
        {
            var filterManager = Kernel.Get<IFilterManager>();

            // A range needs "low-high"; a condition this machine cannot evaluate never matches.
            Assert.False(filterManager.Process(Filter(FilterConditionType.TcpIpAddress, FilterMatchType.Range, "10.0.0.1")));
            Assert.False(filterManager.Process(Filter(FilterConditionType.CustomFunction, FilterMatchType.Is, "x")));
            // A range spanning every IPv4 address matches whatever address this machine has.
            Assert.True(filterManager.Process(Filter(FilterConditionType.TcpIpAddress, FilterMatchType.Range, "0.0.0.0-255.255.255.255")));
        }
    }
}
