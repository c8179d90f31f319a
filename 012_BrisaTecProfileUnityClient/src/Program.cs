/*
 * Settles the real arguments, which may be replaced by the decrypted lines of an /ArgFile, and
 * maps them and the config file into Settings.Default. It then builds or reuses the Ninject kernel
 * and drives the startup sequence that ends in ConfigureComputer. Kernel, Args and the three
 * stopwatches are static state filled in along the way. Main returns 0 on every handled path,
 * including the early exits for a missing arg file and for /PrinterRefresh, and returns 1 after
 * any exception, which is logged through the kernel or else written to a temp file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.DirectoryServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Net;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.ProfileUnity.Client.IoC;
using BrisaTec.ProfileUnity.Client.Module.Portability;
using BrisaTec.ProfileUnity.Client.Module.Printer;
using LW.Public.Extensions;
using Ninject;

namespace BrisaTec.ProfileUnity.Client
{
    class Program
    {
        /// <summary>
        /// Holds the start timestamp until a log manager exists; it reaches the log only after the
        /// kernel is built.
        /// </summary>
        internal static string StartupLogMessage;

        internal static IKernel Kernel;
        const string ArgPrinterRefresh = "/PrinterRefresh";
        /// <summary>
        /// The arguments actually used, after any arg file substitution.
        /// </summary>
        internal static string[] Args;

        internal static readonly Stopwatch OverallStopwatch = new Stopwatch();
        internal static readonly Stopwatch IoCStartupStopwatch = new Stopwatch();
        internal static readonly Stopwatch ConfigureComputerStopwatch = new Stopwatch();

        static int Main(string[] args)
        {
            try
            {
                StartupLogMessage = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " started.";

                OverallStopwatch.Start();

                var argFile = (string)null;
                var argFileArgs = (string[])null;
                var argFileProcessingMessage = "";
                var argFileFlagPresentButFileIsMissing = false;
                // The lambda captures args and the out/ref locals, so a successful load replaces
                // args for every later step, including the PrinterRefresh check.
                // LoadArgsFromArgFile rethrows its errors, so Retry sees each failure.
                Framework.Common.Retry.Action(null, 10, 1, true, () =>
                {
                    argFileArgs = LoadArgsFromArgFile(args, out argFile, ref argFileProcessingMessage, ref argFileFlagPresentButFileIsMissing);
                    if (argFileArgs != null)
                    {
                        args = argFileArgs;
                    }
                });

                Args = args;

                // Command-line values are mapped first and the config file is applied afterwards,
                // both into Settings.Default, before the kernel is created.
                new CommandLineArgsManager().Map(args, Properties.Settings.Default);
                new ConfigFileManager(null).Update(Properties.Settings.Default, null);

                string sessionEnvironmentSeederResult = SessionEnvironmentSeeder.Seed();

                IoCStartupStopwatch.Start();
                // A kernel already assigned to the static field is reused instead of building a
                // new one.
                if (Kernel == null)
                {
                    Kernel = IoCStartup.Startup();
                }
                IoCStartupStopwatch.Stop();

                ILogManager logManager = Kernel.Get<ILogManager>();
                INetworkConnectivityChecker networkConnectivityChecker = Kernel.Get<INetworkConnectivityChecker>();
                ISettingsManager settingsManager = Kernel.Get<ISettingsManager>();

                // The offline check starts with the configured timeout and DNS entry before any of
                // the early exits below.
                networkConnectivityChecker.RunIsOfflineTask(settingsManager.OfflineTestTimeoutMs, settingsManager.OfflineTestDnsEntry);


                logManager.WriteDebug(StartupLogMessage);
                logManager.WriteDebug("SessionEnvironmentSeeder : " + sessionEnvironmentSeederResult);

                // A flag naming a file that does not exist ends the run with success before any
                // service check or configuration.
                if (argFileFlagPresentButFileIsMissing)
                {
                    logManager.WriteWarning($"argFileFlagPresentButFileIsMissing : {argFileFlagPresentButFileIsMissing}");
                    logManager.WriteWarning("WILL NOT PROCESS");

                    return 0;
                }

                // The container service's status is read only when it is installed, as
                // LicenseServiceManager does; a machine without it goes on with the logon.
                if (settingsManager.IsLogon && Kernel.Get<IServiceManager>().IsInstalled("BrisatecContainerService"))
                {
                    var serviceContainerStatus = Kernel.Get<IServiceManager>().GetStatus("BrisatecContainerService");
                    logManager.WriteDebug($"BrisatecContainerService Status: {serviceContainerStatus}");
                    if (serviceContainerStatus == ServiceControllerStatus.Stopped)
                    {
                        logManager.WriteWarning("BrisatecContainerService Status.Stopped; Starting BrisatecContainerService.");
                        Kernel.Get<ICommandLineManager>().RunAndLogOutput("cmd.exe", "/c net start BrisatecContainerService");
                    }
                }

                if (settingsManager.InitialLogon)
                {
                    ProcessPriorityClass priorityClass;
                    // With the Remote Desktop Services role installed the priority stays Normal;
                    // otherwise the configured initial-logon boost is used. A failure to change it
                    // is only logged and never ends the run.
                    if (Kernel.Get<IComputerInfo>().IsRemoteDesktopServicesRoleInstalled)
                    {
                        priorityClass = ProcessPriorityClass.Normal;
                    }
                    else
                    {
                        priorityClass = ((IPortabilitySettings)settingsManager).BoostProcessPriority_InitialLogon;
                    }

                    var currentPriorityClass = Process.GetCurrentProcess().PriorityClass;
                    if (priorityClass == currentPriorityClass)
                    {
                        logManager.WriteDebug($"will not set process priority, priority is already '{priorityClass}'");
                    }
                    else
                    {
                        logManager.WriteInfo($"setting process priority to '{priorityClass}'");
                        try
                        {
                            Process.GetCurrentProcess().PriorityClass = priorityClass;
                        }
                        catch (Exception ex)
                        {
                            logManager.WriteInfo("unable to set process priority '" + ex.GetType().Name + "' '" + ex.Message + "'");
                        }
                    }
                }

                // Only the first argument is checked, ignoring case. Returning here skips the arg
                // file deletion and everything after it.
                if (args.Length > 0 && args[0].Equals(ArgPrinterRefresh, StringComparison.OrdinalIgnoreCase))
                {
                    Kernel.Get<IPrinterModule>().Refresh(true, true);
                    return 0;
                }

                logManager.WriteDebug("argFileProcessingMessage : " + argFileProcessingMessage);

                // The arg file is deleted only when its contents were loaded and the file still
                // exists.
                if (argFileArgs != null)
                {
                    logManager.WriteInfo("LOADED args from /ArgFile = " + argFile);

                    if (argFile != null && File.Exists(argFile))
                    {
                        logManager.WriteInfo("deleting argFile");
                        File.Delete(argFile);
                    }
                }

                Kernel.Get<IActiveDirectoryManager>().LoadAsync(Kernel.Get<ISettingsManager>().SkipAdUserFieldPreload);

                Kernel.Get<IDetectSystemShutdown>().Monitor();

                // License installation is enforced on either side of ConfigureComputer, once
                // before and once after, and only during a logon.
                if (settingsManager.IsLogon)
                {
                    Kernel.Get<ILicenseServiceManager>().EnforceInstallation();
                }
                
                // PostFlightManager receives the final args, so values loaded from an arg file
                // reach it.
                Kernel.Get<IPostFlightManager>().Initialize(args);

                logManager.WriteDebug("Program.Main ConfigureComputer.Run starting...");

                ConfigureComputerStopwatch.Start();
                Kernel.Get<IConfigureComputer>().Run();
                ConfigureComputerStopwatch.Stop();

                if (settingsManager.IsLogon)
                {
                    Kernel.Get<ILicenseServiceManager>().EnforceInstallation();
                }

                OverallStopwatch.Stop();

                logManager.WriteDebug($"IoCStartup Duration        : {IoCStartupStopwatch.Elapsed}");
                logManager.WriteDebug($"ConfigureComputer Duration : {ConfigureComputerStopwatch.Elapsed}");
                logManager.WriteInfo($"Overall Duration           : {OverallStopwatch.Elapsed}");

                return 0;

            }
            catch (Exception ex)
            {
                // If the kernel was never built, or if logging itself throws, the exception text
                // goes to prou.net.client.error.log under %temp%. When temp is unset, Path.Combine
                // gets an empty string and the file lands in the current directory. WriteAllText
                // replaces any earlier content.
                if (Kernel != null)
                {
                    try
                    {
                        Kernel.Get<ILogManager>().WriteFatal(ex);

                        if (ex.InnerException != null)
                        {
                            Kernel.Get<ILogManager>().WriteFatal(ex.InnerException);
                        }
                    }
                    catch
                    {
                        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.client.error.log"), ex.ToString());
                    }
                }
                else
                {
                    File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.client.error.log"), ex.ToString());
                }

                return 1;
            }
        }

        /// <summary>
        /// Returns the arguments read from the file named after /ArgFile, or null when there is no
        /// such flag or the file is missing. The flag is matched case-sensitively and the last
        /// occurrence wins. A trailing /ArgFile with no value counts as not found. Messages are
        /// appended and never reset, so repeated calls accumulate text.
        /// </summary>
        internal static string[] LoadArgsFromArgFile(System.Collections.Generic.IEnumerable<string> args, out string argFile, ref string argFileProcessingMessage, ref bool argFileFlagPresentButFileIsMissing)
        {
            try
            {
                string lastArg = "";

                argFile = null;
                argFileFlagPresentButFileIsMissing = false;
                foreach (var arg in args)
                {
                    if (lastArg.Equals("/ArgFile"))
                    {
                        argFileProcessingMessage += "  Found ArgFile flag with value '" + arg + "'.";
                        argFile = arg;
                    }

                    lastArg = arg;
                }

                if (argFile == null)
                {
                    argFileProcessingMessage += "  ArgFile flag not found.";

                    return null;
                }

                if (!File.Exists(argFile))
                {
                    argFileProcessingMessage += "  ArgFile '" + argFile + "' does not exist?!?.";

                    argFileFlagPresentButFileIsMissing = true;

                    return null;
                }

                var content = File.ReadAllText(argFile);

                content = content.AesDecrypt();

                argFileProcessingMessage += "  ArgFile content decrypted, length " + content.Length + ".";

                // Every double quote is removed, then the text is split on CRLF only and blank
                // lines are dropped. For example, '/Mode\r\n\r\nLogon' yields ['/Mode', 'Logon'].
                // Each line is one argument, so an ini path keeps its spaces. Lines separated by a
                // bare LF stay joined.
                content = content.Replace("\"", "");

                return content.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            }
            catch (Exception ex)
            {
                // The failure is recorded in the message before rethrowing, so the caller's retry
                // still sees the exception.
                argFileProcessingMessage += "  An error occurred trying to process the ArgFile '" + ex.GetType().Name + "' '" + ex.Message + "'.";

                throw;
            }
        }
    }
}
