/*
 * Console tool that lists, installs (replays) and uninstalls packages and clears their caches.
 * Main attaches to the parent console, records the start time and hands off to FlexAppProgram. Its
 * overrides map command-line arguments and the config file into Settings.Default, build the
 * dependency-injection kernel and run the command. Run resolves the settings, the two cloud file
 * systems and the package module from the kernel. It then acts on the first command flag it finds
 * in a fixed order and delegates the work to the module. Package input is JSON read from a path, a
 * cloud path or a named memory-mapped file whose name starts with 'mm-'.
 */
using System;
using Ninject;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Misc;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.FlexApp.IoC;
using BrisaTec.ProfileUnity.Client.FlexApp.Properties;
using Newtonsoft.Json;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    internal class Program
    {
        /// <summary>
        /// Start time captured in Main before any logger exists; Run writes it once the kernel
        /// supplies ILogManager.
        /// </summary>
        internal static string StartupLogMessage;
        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);
       
        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        /// <summary>
        /// Returns FlexAppProgram's exit code. AttachConsole with -1 attaches to the parent
        /// process's console, so output appears in the launching shell. If attaching fails the
        /// program still runs, and the cleanup below is skipped.
        /// </summary>
        internal static int Main(string[] args)
        {            
            var success = AttachConsole(-1);
            try
            {                
                StartupLogMessage = "Started at: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var program = new FlexAppProgram();
                return program.Main(args);
            }
            finally
            {
                // only free console if we succeeded above
                if (success)
                {
                    // Runs even when the program throws, but only if attaching succeeded. It sends
                    // an Enter keystroke to the active window before the console is released.
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                    FreeConsole();
                }
            }
        }
    }

    /// <summary>
    /// Concrete program for ProgramBase; its overrides supply argument and config mapping, kernel
    /// creation, header logging and the command dispatch in Run.
    /// </summary>
    public class FlexAppProgram : ProgramBase
    {
        /// <summary>
        /// Name handed to ProgramBase for its last-chance error log.
        /// </summary>
        protected override string LastChanceLogName => "flexapp.error.log";

        /// <summary>
        /// Static services resolved from the kernel at the start of Run; they stay null until Run
        /// executes.
        /// </summary>
        private static ISettingsManager settingsManager;
        private static ICloudFileSystemReadOnly cFSReadOnly;
        private static ICloudFileSystemLwCloud cFSLw;
        private static IFlexAppDiaModule_Latest module;
        private static ILogManager _logManager;

        protected override void ArgsIntoSettings(string[] args)
        {
            // Copies parsed command-line switches into the shared Settings.Default instance.
            new CommandLineArgsManager().Map(args, Settings.Default);
        }

        protected override void CommonConfigIntoSettings()
        {
            // Merges values from the common config file into the same Settings.Default instance
            // that the argument mapping writes to.
            new ConfigFileManager().Update(Settings.Default);
        }

        protected override void KernelStartup()
        {
            // Kernel must be set here before LogHeader or Run, since both resolve services from
            // it.
            Kernel = IoCStartup.Startup();
        }

        protected override void LogHeader(string[] args)
        {
            // Logs the arguments and current settings as a debugging header, using services
            // resolved from the kernel.
            Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());
        }

        /// <summary>
        /// Returns 0 on success; every missing or invalid argument throws an Exception instead of
        /// returning a non-zero code. Commands are tested in this order: Help, List, Install,
        /// DaveJitCutInstall, Uninstall, ClearCache, ClearShadowCache. So if both /List and
        /// /Install are given, only the list runs.
        /// </summary>
        protected override int Run(string[] args)
        {                
            _logManager = Kernel.Get<ILogManager>();
            _logManager.WriteDebug(Program.StartupLogMessage);

            settingsManager = Kernel.Get<ISettingsManager>();
            cFSReadOnly = Kernel.Get<ICloudFileSystemReadOnly>();
            cFSLw = Kernel.Get<ICloudFileSystemLwCloud>();
            module = Kernel.Get<IFlexAppDiaModule_Latest>();

            // Help text is written through the debug log, not directly to the console.
            if (settingsManager.Help)
            {
                _logManager.WriteDebug($"App      : {typeof(Program).Assembly.GetName().Name} v{typeof(Program).Assembly.GetName().Version}");
                _logManager.WriteDebug($"Usage    : BrisaTec.ProfileUnity.Client.FlexApp [command] [arguments]");
                _logManager.WriteDebug($"           [/LogPath <path>] (default %temp%\\profileunity)");
                _logManager.WriteDebug($"           [/LogLevel <level>] (default Debug)");
                _logManager.WriteDebug($"Descr    : a tool to list, replay, reverse flexapps");
                _logManager.WriteDebug($"Notes    : cmds with /File must data from /List");
                _logManager.WriteDebug($"           an install run with /File cannot be uninstalled with /Package (or vice versa)");
                _logManager.WriteDebug($"           an install run with /Package /Jitcut must be uninstalled with /Package /JitCut");
                _logManager.WriteDebug($"           /JitCut will replay packages as jitcuts");
                _logManager.WriteDebug($"           /Clean will delete the file provided on the cmd line");
                _logManager.WriteDebug($"           example /Packages file:"); 
                _logManager.WriteDebug($"           [");
                _logManager.WriteDebug($"              \"\\\\path\\to\\my1st.json\",");
                _logManager.WriteDebug($"              \"\\\\path\\to\\my2nd.json\",");
                _logManager.WriteDebug($"              \"\\\\path\\to\\my3rd.json\"");
                _logManager.WriteDebug($"           ]");
                _logManager.WriteDebug($"           memory mapped files must be named with a prefix of mm-");
                _logManager.WriteDebug($"Commands :");
                _logManager.WriteDebug($"/Help");
                _logManager.WriteDebug($"   Display help");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp Help");
                _logManager.WriteDebug($"/List");
                _logManager.WriteDebug($"   List flexapp packages installed on the machine");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /List");
                _logManager.WriteDebug($"");
                _logManager.WriteDebug($"/Install  /File <file> [/Clean]");
                _logManager.WriteDebug($"   Replay one or more packages.  /File must be json, containing a list of entries from /List.  (can be a memory mapped file name)");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /Install /File 'mypackages.json'");
                _logManager.WriteDebug($"/Install /Package <path\\to\\my.vhdx> [/JitCut]");
                _logManager.WriteDebug($"   Replay one package.  /Package must be vhd(x) or fa1");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /Install /Package 'myapp.vhdx'");
                _logManager.WriteDebug($"/Install  /Packages <file> [/JitCut] [/Clean]");
                _logManager.WriteDebug($"   Replay one or more packages.  /Packages must be a json file, containing a list of strings to vhd(x)'s or fa1's.  (can be a memory mapped file name)");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /Install /Packages 'mydisks.json'");

                _logManager.WriteDebug($"/DaveJitCutInstall  /Packages <file> /SessionId <int>");
                _logManager.WriteDebug($"   Replay one or more packages as jitcuts via DAVEs algo.  /Packages must be a json file, containing a list of strings to vhd(x)'s or fa1's.  (can be a memory mapped file name)");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /DaveJitCutInstall /Packages 'mydisks.json'");
                _logManager.WriteDebug($"");
                _logManager.WriteDebug($"/Uninstall /File <file> [/Clean]");
                _logManager.WriteDebug($"   Reverse one or more packages.  /File must be a json file, containing a list of entries from /List.  (can be a memory mapped file name)");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /Uninstall /File 'mypackages.json'");
                _logManager.WriteDebug($"/Uninstall /Package <path\\to\\my.vhdx>");
                _logManager.WriteDebug($"   Reverse one package.  /Package must be vhd(x) or fa1");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /Uninstall /Package 'myapp.vhdx'");
                _logManager.WriteDebug($"/Uninstall /Packages <file> [/Clean]");
                _logManager.WriteDebug($"   Reverse one or more packages.  /Packages must be a json file, containing a list of strings to vhd(x)'s or fa1's.  (can be a memory mapped file name)");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /Uninstall /Packages 'myvhdxs.json'");
                _logManager.WriteDebug($"");
                _logManager.WriteDebug($"/ClearFileCache [/Hash <parentDiskFileHash>]");
                _logManager.WriteDebug($"   Clears the packages local file cache.  If hash is not provided, all package caches will be cleared.  Note that if a package is still installed then this will certainly blow up.");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /ClearCache /Hash '15945290715f0d7407536607d346d5d09e5a651c28615d8b690df7c4ceec5f0c'");
                _logManager.WriteDebug($"/ClearShadowCache");
                _logManager.WriteDebug($"   Clears the entire shadow cache.  Only works if all packages are first uninstalled.");
                _logManager.WriteDebug($"   Usage: BrisaTec.ProfileUnity.Client.FlexApp /ClearShadowCache");
                return 0;
            }

            if (settingsManager.List)
            {
                // The help text states that /File input must come from this output, and /File is
                // parsed as a list of PuncPackage. The JSON goes to standard error, not standard
                // output.
                var packages = module.GetPackagesInstalledForAnyone();
                var json = JsonConvert.SerializeObject(packages, Formatting.Indented);
                Console.Error.WriteLine(json);
                return 0;
            }

            if (settingsManager.Install)
            {
                _logManager.WriteDebug("settingsManager.Install");
                // At least one of /File, /Package or /Packages is required. When several are
                // given, /File wins over /Package, which wins over /Packages.
                if (string.IsNullOrEmpty(settingsManager.File) && string.IsNullOrEmpty(settingsManager.Package) && string.IsNullOrEmpty(settingsManager.Packages))
                {
                    throw new Exception("install command requires /File or /Package or /Packages parameter");
                }

                if (!string.IsNullOrEmpty(settingsManager.File))
                {
                    _logManager.WriteDebug("settingsManager.File " + settingsManager.File);
                    // Existence is checked for memory-mapped names and both cloud file systems;
                    // see FileExists.
                    if (!FileExists(settingsManager.File, cFSReadOnly, cFSLw))
                    {
                        throw new Exception("/File parameter does not exist");
                    }
                    var json = FileReadAllText(settingsManager.File);
                    // With /Clean the input is deleted right after it is read and before it is
                    // parsed, so a malformed file is removed as well.
                    if (settingsManager.Clean)
                    {
                        System.IO.File.Delete(settingsManager.File);
                    }
                    // /File entries are complete package records, so no GetPackage lookup is made
                    // and /JitCut is not consulted.
                    var packages = JsonConvert.DeserializeObject<List<PuncPackage>>(json);
                    module.Install(packages);
                    return 0;
                }

                if (!string.IsNullOrEmpty(settingsManager.Package))
                {
                    if (!FileExists(settingsManager.Package, cFSReadOnly, cFSLw))
                    {
                        throw new Exception("/Package parameter does not exist");
                    }
                    // Builds one package record from the disk path and passes the JitCut flag
                    // through. The help text requires the same flag when uninstalling such a
                    // package.
                    var package = module.GetPackage(settingsManager.Package, settingsManager.JitCut);
                    module.Install(new List<PuncPackage>() { package });
                    return 0;
                }

                if (!string.IsNullOrEmpty(settingsManager.Packages))
                {
                    if (!FileExists(settingsManager.Packages, cFSReadOnly, cFSLw))
                    {
                        throw new Exception("/Packages parameter does not exist");
                    }
                    var json = FileReadAllText(settingsManager.Packages);
                    if (settingsManager.Clean)
                    {
                        System.IO.File.Delete(settingsManager.Packages);
                    }
                    // /Packages is a JSON array of disk path strings; GetPackages turns them into
                    // package records, with the JitCut flag passed along.
                    var pkgs = JsonConvert.DeserializeObject<List<string>>(json);
                    var packages = module.GetPackages(pkgs, settingsManager.JitCut);
                    module.Install(packages);
                    return 0;
                }

                throw new Exception("install command unepected args");
            }

            if (settingsManager.DaveJitCutInstall)
            {
                // Only /Packages is accepted here; /SessionId goes to the module unchanged and
                // /JitCut is not used.
                if (string.IsNullOrEmpty(settingsManager.Packages))
                {
                    throw new Exception("DaveJitCutInstall command requires /Packages parameter");
                }

                if (!string.IsNullOrEmpty(settingsManager.Packages))
                {
                    if (!FileExists(settingsManager.Packages, cFSReadOnly, cFSLw))
                    {
                        throw new Exception("/Packages parameter does not exist");
                    }
                    var json = FileReadAllText(settingsManager.Packages);
                    if (settingsManager.Clean)
                    {
                        System.IO.File.Delete(settingsManager.Packages);
                    }
                    var pkgs = JsonConvert.DeserializeObject<List<string>>(json);
                    module.DaveJitCutInstall(pkgs, settingsManager.SessionId);
                    return 0;
                }

                throw new Exception("DaveJitCutInstall command unepected args");
            }
            
            if (settingsManager.Uninstall)
            {
                _logManager.WriteDebug("settingsManager.Uninstall");
                if (string.IsNullOrEmpty(settingsManager.File) && string.IsNullOrEmpty(settingsManager.Package) && string.IsNullOrEmpty(settingsManager.Packages))
                {
                    throw new Exception("uninstall command requires /File or /Package or /Packages parameter");
                }

                // Uninstall mirrors the install branches with the same precedence. The help text
                // says a /File install cannot be reversed with /Package, or the other way round.
                if (!string.IsNullOrEmpty(settingsManager.File))
                {
                    _logManager.WriteDebug("settingsManager.File " + settingsManager.File);
                    if (!FileExists(settingsManager.File, cFSReadOnly, cFSLw))
                    {
                        throw new Exception("/File parameter does not exist");
                    }
                    var json = FileReadAllText(settingsManager.File);
                    if (settingsManager.Clean)
                    {
                        System.IO.File.Delete(settingsManager.File);
                    }
                    var packages = JsonConvert.DeserializeObject<List<PuncPackage>>(json);
                    module.Uninstall(packages);
                    return 0;
                }

                if (!string.IsNullOrEmpty(settingsManager.Package))
                {
                    _logManager.WriteDebug("settingsManager.Package " + settingsManager.Package);
                    if (!FileExists(settingsManager.Package, cFSReadOnly, cFSLw))
                    {
                        throw new Exception("/Package parameter does not exist");
                    }
                    var package = module.GetPackage(settingsManager.Package, settingsManager.JitCut);
                    module.Uninstall(new List<PuncPackage>() { package });
                    return 0;
                }

                if (!string.IsNullOrEmpty(settingsManager.Packages))
                {
                    _logManager.WriteDebug("settingsManager.File " + settingsManager.Packages);
                    if (!FileExists(settingsManager.Packages, cFSReadOnly, cFSLw))
                    {
                        throw new Exception("/Packages parameter does not exist");
                    }
                    var json = FileReadAllText(settingsManager.Packages);
                    if (settingsManager.Clean)
                    {
                        System.IO.File.Delete(settingsManager.Packages);
                    }
                    var pkgs = JsonConvert.DeserializeObject<List<string>>(json);
                    var packages = module.GetPackages(pkgs, settingsManager.JitCut);
                    module.Uninstall(packages);
                    return 0;
                }

                throw new Exception("uninstall command unepected args");
            }

            if (settingsManager.ClearCache)
            {
                // A missing or empty /Hash is passed as is; per the help text, the module then
                // clears every package cache.
                var hash = settingsManager.Hash;
                _logManager.WriteDebug("settingsManager.ClearCache Hash: " + settingsManager.Hash);
                module.ClearCache(hash);
                return 0;
            }

            if (settingsManager.ClearShadowCache)
            {
                _logManager.WriteDebug("settingsManager.ClearShadowCache");
                module.ClearShadowCache();
                return 0;
            }
            
            // Reached only when no command flag is set.
            throw new Exception("unexpected command line arg(s)");
        }

        /// <summary>
        /// Case-insensitive substring test: any path containing this host name anywhere is routed
        /// to the LwCloud file system.
        /// </summary>
        private static bool IsLwCloud(string path)
        {
            return path.ToLower().Contains("download.vendorcloud.example");
        }

        /// <summary>
        /// Names beginning with 'mm-' are treated as named memory-mapped files. A successful open
        /// means the file exists, a FileNotFoundException means it does not, and any other failure
        /// propagates. The prefix test is case-sensitive, so 'MM-x' is checked as a path. Other
        /// paths go to the LwCloud file system when IsLwCloud matches, and otherwise to the
        /// read-only cloud file system.
        /// </summary>
        private static bool FileExists(string path, ICloudFileSystemReadOnly cFSReadOnly, ICloudFileSystemLwCloud cFSLw)
        {
            if (path.StartsWith("mm-"))
            {
                try
                {
                    // The mapping is disposed at once, because only the open attempt matters.
                    using (var _ = MemoryMappedFile.OpenExisting(path))
                    {
                        return true;
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    return false;
                }
            }
            return IsLwCloud(path) ? cFSLw.File.Exists(path) : cFSReadOnly.File.Exists(path);
        }

        /// <summary>
        /// Memory-mapped input is decoded as UTF-8 from the whole view. Any other path is read with
        /// File.ReadAllText, not through the cloud file system abstractions that FileExists uses.
        /// </summary>
        private static string FileReadAllText(string path)
        {
            if (path.StartsWith("mm-"))
            {
                using (var mmf = MemoryMappedFile.OpenExisting(path))
                using (var view = mmf.CreateViewAccessor())
                {
                    // Capacity covers the whole view, which can be larger than the data written
                    // into it. For example, 100 bytes of JSON in a 4096-byte view decode to the
                    // JSON text followed by whatever the remaining 3996 bytes hold.
                    var buffer = new byte[view.Capacity];
                    view.ReadArray(0, buffer, 0, buffer.Length);
                    return Encoding.UTF8.GetString(buffer);
                }
            }
            return System.IO.File.ReadAllText(path);
        }
    }
}
