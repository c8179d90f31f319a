/*
 * Entry point that applies command-line and config-file settings and builds the container. It then
 * either installs or uninstalls the service, runs it in a console for /debug, or hands it to the
 * Windows service host. It returns 0 on each normal path and 1 when an exception escapes, logging
 * that exception through the container when one exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Configuration.Install;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Service.Framework;
using Ninject;
using Ninject.Syntax;

namespace BrisaTec.ProfileUnity.Client.Service
{
    internal class Program
    {
        internal static IKernel Kernel;

        /// <summary>
        ///     The main entry point for the application.
        ///     this class does nothing much at all except setup the app and start the service runner
        /// </summary>
        internal static int Main(string[] args)
        {
            try
            {
                // initial body of set up and start
                new CommandLineArgsManager().Map(args, Properties.Settings.Default);
                // Both setting sources are applied before the kernel is built, because IoCStartup
                // reads the log level to choose modules and fixes the log file path.
                new Common.Config.ConfigFileManager(null).Update(Properties.Settings.Default);

                // A kernel already assigned to this field is used as is.
                if (Kernel == null)
                {
                    Kernel = IoC.IoCStartup.Startup();
                }

                Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());

                // while this command has no dependencies, there has never been a precedent for writing
                // the internal workings of the app as external code
                if (args.FirstOrDefault(x => (x.ToLower() == "/install")) != null)
                {
                    // Switches are matched case-insensitively and checked in this order, so
                    // /install wins over /uninstall and /debug. The installer helper runs
                    // ClientServiceInstaller from this assembly.
                    ManagedInstallerClass.InstallHelper(new[] {Assembly.GetExecutingAssembly().Location});
                    return 0;
                }

                if (args.FirstOrDefault(x => (x.ToLower() == "/uninstall")) != null)
                {
                    ManagedInstallerClass.InstallHelper(new[] {"/u", Assembly.GetExecutingAssembly().Location});
                    return 0;
                }

                var logManager = Kernel.Get<ILogManager>();
                var service = Kernel.Get<IClientService>();

                if (args.FirstOrDefault(x => x.ToLower() == "/debug") != null)
                {
                    logManager.WriteInfo("Starting in debug/console mode.");
                    new ServiceRunnerAsConsole(service).Start(args);
                }
                else
                {
                    logManager.WriteInfo("Starting in windows service mode.");
                    var serviceRunner = new ServiceRunnerAsWindowsService(service, logManager);
                    serviceRunner.Run();
                }

                logManager.WriteInfo("Exiting");
                return 0;
            }
            catch (Exception e)
            {
                if (Kernel != null)
                {
                    var li = Kernel.Get<ILogManager>();
                    li.WriteFatal(e);

                    if (e.InnerException != null)
                    {
                        li.WriteFatal(e.InnerException);
                    }
                }
                else
                {
                    // Without a container there is no log manager, so the error goes to a fixed
                    // file in the temp folder; if the temp variable is unset, the path is relative
                    // to the working directory.
                    File.WriteAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "brisatec.profileunity.client.service.error.log"), e.ToString());
                }

                return 1;
            }
        }
    }
}
