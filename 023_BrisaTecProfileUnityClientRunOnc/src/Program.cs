/*
 * Merges command-line arguments and the config file into the settings, then builds the container,
 * logs debug info and runs the main task. Returns 0 on success, or 1 after any exception.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.RunOnce.IoC;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.RunOnce
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class Program
    {
        private static IKernel Kernel;

        internal static int Main(string[] args)
        {
            try
            {
                var commandLineArgsManager = new CommandLineArgsManager();
                // The settings must be filled before the kernel is built, because loading the
                // modules reads the log level and the log file from them.
                commandLineArgsManager.Map(args, Properties.Settings.Default);

                var configFileManager = new ConfigFileManager(null);
                configFileManager.Update(Properties.Settings.Default, null);

                // The kernel is kept in a static field and built only on the first call.
                if (Kernel == null)
                    Kernel = IoCStartup.Startup();

                Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());

                var main = Kernel.Get<IMain>();
                main.Run();

                return 0;
            }
            catch (Exception e)
            {
                // When a kernel exists, the log manager can be resolved, so the error goes to the
                // configured log. Only one level of inner exception is written.
                if (Kernel != null)
                {
                    var logManager = Kernel.Get<ILogManager>();
                    logManager.WriteFatal(e);

                    if (e.InnerException != null)
                        logManager.WriteFatal(e.InnerException);
                }
                else
                {
                    // Kernel is not instantiated, write a log in the %temp% folder
                    File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "",
                        "prou.net.runonce.error.log"), e.ToString());
                }

                return 1;
            }
        }
    }
}
