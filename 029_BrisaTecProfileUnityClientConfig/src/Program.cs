/*
 * Entry point that applies command-line arguments to the saved settings, builds the kernel, logs
 * diagnostic details and runs ConfigureClient, turning its result into an exit code. The static
 * Kernel is reused if already set and built here otherwise. Errors are logged through the kernel's
 * log manager when a kernel exists, or written to a file in the temp folder otherwise, and the
 * process returns 1.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Ninject;
using Ninject.Modules;

// ReSharper disable RedundantNameQualifier
namespace BrisaTec.ProfileUnity.Client.Configure
{
    internal class Program
    {
        internal static IKernel Kernel;

        private static int Main(string[] args)
        {
            try
            {
                var dateTimeNowString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                var commandLineArgs = new CommandLineArgsManager();
                // Arguments must be mapped into Properties.Settings.Default before the kernel is
                // built, because IoCStartup and the log manager binding read their log level and
                // path from those settings.
                commandLineArgs.Map(args, Properties.Settings.Default);

                var configFileManager = new ConfigFileManager(null);
                configFileManager.Update(Properties.Settings.Default, null);

                if (Kernel == null)
                {
                    Kernel = IoC.IoCStartup.Startup();
                }

                var logManager = Kernel.Get<ILogManager>();
                logManager.WriteInfo(dateTimeNowString + " started.");

                var infoLogger = Kernel.Get<ILogDebuggingInfo>();
                var settingsManager = Kernel.Get<ISettingsManager>();
                infoLogger.Log(args, settingsManager);

                var configureClient = Kernel.Get<IConfigureClient>();
                var commandSucceeded = configureClient.Run();
                return commandSucceeded ? 0 : 1;
            }
            catch (Exception ex)
            {
                if (Kernel != null)
                {
                    var log = Kernel.Get<ILogManager>();

                    log.WriteFatal(ex);
                    if (ex.InnerException != null)
                    {
                        log.WriteFatal(ex.InnerException);
                    }
                }
                else
                {
                    // When the temp variable is unset, Path.Combine with an empty folder puts the
                    // error file in the working directory.
                    File.WriteAllText(
                        Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.client.configure.error.log"),
                        ex.ToString());
                }

                return 1;
            }
            finally
            {
                // This also runs after a failure, so a finished line is logged whenever a kernel
                // exists.
                if (Kernel != null)
                {
                    var log = Kernel.Get<ILogManager>();
                    var dateTimeNowString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    log.WriteInfo(dateTimeNowString + " finished.");
                }
            }
        }
    }
}
