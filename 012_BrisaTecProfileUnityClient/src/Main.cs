/*
 * Runs one client session from a command line: it can swap the arguments for the contents of an
 * /ArgFile, maps them onto the default settings, builds the IoC kernel once, and then resolves and
 * runs the services in a fixed order. That order is directory loading, the shutdown monitor,
 * postflight initialization and then computer configuration. Phase timings go to the log at the
 * end. Run returns 0 on success and 1 on any exception. When no kernel exists yet, the failure is
 * written to a file in the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.DirectoryServices;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.ProfileUnity.Client.IoC;
using BrisaTec.ProfileUnity.Client.Properties;
using Ninject;

namespace BrisaTec.ProfileUnity.Client
{
    internal class Main
    {
        /// <summary>
        /// These stopwatches are stopped only on the success path, so an exception leaves them
        /// running and no durations are logged.
        /// </summary>
        internal static readonly Stopwatch MainStopwatch = new Stopwatch();
        internal static readonly Stopwatch IoCStartupStopwatch = new Stopwatch();
        internal static readonly Stopwatch ConfigureComputerStopwatch = new Stopwatch();
        /// <summary>
        /// Built by Run only while null, so a kernel assigned earlier is reused; the catch block
        /// uses its null state to choose between the log manager and the temp-file fallback.
        /// </summary>
        internal static IKernel Kernel;
        /// <summary>
        /// Holds the effective arguments: the ArgFile lines when one was loaded, otherwise the raw
        /// command line.
        /// </summary>
        internal static string[] Args;

        internal static int Run(string[] args)
        {
            try
            {
                MainStopwatch.Start();

                // load args from ArgFile if present
                string argFile;
                // When an ArgFile loads, its lines replace the whole command line before mapping,
                // so settings then come only from the file.
                var loadArgsFromArgFile = LoadArgsFromArgFile(args, out argFile);
                if (loadArgsFromArgFile != null)
                {
                    args = loadArgsFromArgFile;
                }

                Args = args;

                var cla = new CommandLineArgsManager();
                cla.Map(args, Settings.Default);

                IoCStartupStopwatch.Start();
                if (Kernel == null)
                {
                    Kernel = IoCStartup.Startup();
                }
                IoCStartupStopwatch.Stop();

                // IoC is all set, get the log manager
                var logManager = Kernel.Get<ILogManager>();

                // log CommandLine
                logManager.WriteDebug(Program.StartupLogMessage);

                // if ArgFile was provided then log that we used it
                if (loadArgsFromArgFile != null)
                {
                    logManager.WriteInfo("LOADED args from /ArgFile = " + argFile);

                    // cleanup the ArgFile
                    if (Kernel.Get<ISettingsManager>().CleanupPostflight && argFile != null && File.Exists(argFile))
                    {
                        File.Delete(argFile);
                    }
                }

                // load ad in background
                Kernel.Get<IActiveDirectoryManager>().LoadAsync();

                // setup monitor for system shutdown
                Kernel.Get<IDetectSystemShutdown>().Monitor();

                // Receives the effective arguments, so postflight sees the ArgFile contents and
                // not the original command line.
                Kernel.Get<IPostFlightManager>().Initialize(args);

                ConfigureComputerStopwatch.Start();
                Kernel.Get<IConfigureComputer>().Run();
                ConfigureComputerStopwatch.Stop();
                MainStopwatch.Stop();
                Program.OverallStopwatch.Stop();
                logManager.WriteDebug("IoCStartup Duration " + IoCStartupStopwatch.Elapsed);
                logManager.WriteDebug("EmbeddedDllResolver Duration " + Framework.IoC.EmbeddedDllResolver.Stopwatch2.Elapsed);
                logManager.WriteDebug("ConfigureComputer Duration " + ConfigureComputerStopwatch.Elapsed);
                logManager.WriteDebug("Main Duration " + MainStopwatch.Elapsed);
                logManager.WriteInfo("Overall Duration " + Program.OverallStopwatch.Elapsed);
                return 0;
            }
            catch (Exception ex)
            {
                // handle errors during reading of Settings and during IoC setup
                if (Kernel != null)
                {
                    // A second fatal entry records the inner exception when there is one.
                    Kernel.Get<ILogManager>().WriteFatal(ex);
                    if (ex.InnerException != null)
                    {
                        Kernel.Get<ILogManager>().WriteFatal(ex.InnerException);
                    }
                }
                else
                {
                    // If the temp variable is unset, Combine receives an empty string and the file
                    // lands relative to the current directory; the text is overwritten on each
                    // failure.
                    var tempPath = Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.client.error.log");
                    File.WriteAllText(tempPath, ex.ToString());
                }
                return 1;
            }


        }

        /// <summary>
        /// The file name is the token that follows "/ArgFile", matched case-sensitively; when the
        /// switch appears twice the later value wins, and a trailing "/ArgFile" with nothing after
        /// it supplies no name.
        /// </summary>
        private static string[] LoadArgsFromArgFile(System.Collections.Generic.IEnumerable<string> args, out string argFile)
        {
            string previousArg = "";
            argFile = null;
            foreach (var arg in args)
            {
                if (previousArg.Equals("/ArgFile"))
                {
                    argFile = arg;
                }
                previousArg = arg;
            }

            if (argFile == null || !File.Exists(argFile))
            {
                return null;
            }

            // All double quotes are stripped and lines are split only on CRLF, dropping empty
            // lines; for example, "/A\r\n\"C:\\x y\"\r\n" becomes ["/A", "C:\\x y"], while a file
            // with bare LF breaks yields one entry.
            return File.ReadAllText(argFile).Replace("\"", "").Split(new [] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
