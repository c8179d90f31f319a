/*
 * Command-line entry point that attaches to the caller's console, prints help or maps arguments
 * onto the settings, then builds the container and runs the service action. The settings must be
 * fully populated before IoCStartup runs, because the kernel and the log manager bindings read
 * them while being built. The exit code is 0 on success or help and 1 on any exception. An
 * exception is logged through the container when one exists, or else written to a file in the temp
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.ServiceManager.IoC;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;

namespace BrisaTec.ProfileUnity.Client.ServiceManager
{
    internal class Program
    {
        /// <summary>
        /// Win32 value telling AttachConsole to use the parent process's console.
        /// </summary>
        private const int AttachParentProcess = -1;

        /// <summary>
        /// Built on first need in Main, and a kernel assigned beforehand is used as it is; the
        /// catch block relies on it being null to choose the fallback error file.
        /// </summary>
        internal static IKernel Kernel;

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);

        internal static int Main(string[] args)
        {
            try
            {
                AttachConsoleForCommandLineMode();

                // The help check runs before any settings are touched, so it needs neither the
                // config nor the container.
                if (args.Contains("/?") || args.Contains("-?"))
                {
                    WriteHelp();
                    return 0;
                }

                //Record allowed service short names defined in app.config but not in path
                var allowedServiceShortNamesFromConfig =
                    Properties.Settings.Default.AllowedServiceShortNames;

                // Mapping may overwrite any setting, including AllowedServiceShortNames; the value
                // captured above is written back afterwards, so only the configuration file
                // decides that list, as the help text states.
                new CommandLineArgsManager().Map(args,
                    Properties.Settings.Default);

                // Runs after argument mapping and before the allowed list is restored, so it sees
                // the command-line values, including any passed allowed list.
                new ConfigFileManager(null).Update(Properties.Settings.Default, null);

                //Set the string as it was prior to any change by passing in special characters on the path.
                Properties.Settings.Default.AllowedServiceShortNames =
                    allowedServiceShortNamesFromConfig;

                if (Kernel == null)
                {
                    Kernel = IoCStartup.Startup();
                }

                // Debug info is logged before Run, so the arguments and settings are recorded even
                // when the action then throws.
                Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());
                Kernel.Get<IService>().Run();

                return 0;
            }
            catch (Exception ex)
            {
                // A failure inside IoCStartup leaves Kernel null and takes the file branch
                // instead.
                if (Kernel != null)
                {
                    Kernel.Get<ILogManager>().WriteFatal(ex);
                    if (ex.InnerException != null)
                    {
                        Kernel.Get<ILogManager>().WriteFatal(ex.InnerException);
                    }
                }
                else
                {
                    // If the temp variable is unset, combining with an empty string yields a bare
                    // file name that resolves against the current directory; the file is
                    // overwritten on each failure.
                    File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "",
                        "prou.net.client.servicemanager.error.log"), ex.ToString());
                }
                return 1;
            }
        }

        #region Private Methods

        private static void WriteHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("Description:");
            Console.WriteLine("ServiceManager.exe starts and stops services.");
            Console.WriteLine("");
            Console.WriteLine("Usage:");
            Console.WriteLine("exe /ServiceShortName service /Action action");
            Console.WriteLine("");
            Console.WriteLine("Options:");
            Console.WriteLine("/ServiceShortName The short name of the service to act on.");
            Console.WriteLine("/Action           The action to perform.");
            Console.WriteLine("                  Valid values are Start/Stop/Restart.");
            Console.WriteLine("/LogLevel         The level to log at.");
            Console.WriteLine("                  Valid values are Fatal/Error/Warning/Info/Debug.");
            Console.WriteLine("                  Default is Fatal.");
            Console.WriteLine("/LogPath          The path where the log will be written.");
            Console.WriteLine("                  May use environment variables.");
            Console.WriteLine("                  Default is blank.");
            Console.WriteLine("                  If not provided then defaults to %temp%.");
            Console.WriteLine("/LogName          The name of the log file.");
            Console.WriteLine("                  May use environment variables.");
            Console.WriteLine("                  Default is blank.");
            Console.WriteLine("                  If not provided then defaults to servicemanager_domain_user_time.log");
            Console.WriteLine("/AllowedServiceShortNames");
            Console.WriteLine(
                "                  A comma delimited list of services the exe is allowed to operate on.");
            Console.WriteLine("                  May only be set via configuration file.");
            Console.WriteLine("                  Spooler is always on the allowed list.");
            Console.WriteLine("/?                This message.");
            Console.WriteLine("");
            Console.WriteLine("Notes:");
            Console.WriteLine("All options may be set via command line or via configuration file,");
            Console.WriteLine("except for AllowedServiceShortNames which may only be set via configuration file.");
        }

        #endregion

        #region DLL Imports

        /// <summary>
        /// Attaches to the launching console so that output from the help text and Service.Message
        /// is visible; the return value is ignored and any exception is swallowed, so running
        /// without a parent console is not an error.
        /// </summary>
        internal static void AttachConsoleForCommandLineMode()
        {
            try
            {
                AttachConsole(AttachParentProcess);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
