/*
 * Maps command-line switches onto the default settings, builds the Ninject kernel once, and logs
 * startup details. It then installs the service, uninstalls it, or runs the client service, either
 * as a console app or as a Windows service. The static kernel is reused across calls. Failures are
 * logged as fatal through the kernel, or written to a temp-folder file if there is no kernel, and
 * give exit code 1 instead of 0.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

using BrisaTec.ProfileUnity.Client.Service.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

using BrisaTec.ProfileUnity.Client.Service.IoC;

using Ninject;


namespace BrisaTec.ProfileUnity.Client.Service
{
    class Main
    {
        internal static IKernel Kernel;

        internal static int Run(string[] args)
        {
            try
            {
                #region process command line
                new CommandLineArgsManager().Map(args, Properties.Settings.Default);
                #endregion

                // The kernel is built only while it is still null, so a kernel assigned beforehand
                // is kept.
                if (Kernel == null)
                {
                    Kernel = IoCStartup.Startup();
                }

                #region get services and log intro
                ILogDebuggingInfo debuggingInfo = Kernel.Get<ILogDebuggingInfo>();
                debuggingInfo.Log(args, Kernel.Get<ISettingsManager>());
                #endregion


                // Switches are compared after lowercasing. Because the checks run in this order,
                // /install wins over /uninstall and /debug, and /uninstall wins over /debug.
                if (args.FirstOrDefault(x => x.ToLower() == "/install") != null)
                {
                    ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                }
                else if (args.FirstOrDefault(x => x.ToLower() == "/uninstall") != null)
                {
                    ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                }
                else
                {
                    ILogManager log = Kernel.Get<ILogManager>();
                    IClientService client = Kernel.Get<IClientService>();

                    if (args.FirstOrDefault(x => x.ToLower() == "/debug") != null)
                    {
                        log.WriteInfo("Starting in debug/console mode.");

                        ServiceRunnerAsConsole runnerAsConsole = new ServiceRunnerAsConsole(client);
                        runnerAsConsole.Start(args);
                    }
                    else
                    {
                        log.WriteInfo("Starting in windows service mode.");

                        ServiceRunnerAsWindowsService runnerServiceApp = new ServiceRunnerAsWindowsService(client, log);
                        runnerServiceApp.Run();
                    }

                    // Reached only after the runner's Start or Run returns.
                    log.WriteInfo("Exiting");
                }
            }
            catch (Exception ex)
            {
                // Kernel is still null if mapping the arguments or building the kernel threw, so
                // logging falls back to a plain file.
                if (Kernel != null)
                {
                    ILogManager log = Kernel.Get<ILogManager>();

                    log.WriteFatal(ex);
                    if (ex.InnerException != null)
                    {
                        log.WriteFatal(ex.InnerException);
                    }
                }
                else
                {
                    // If the temp variable is missing, the directory part is empty, so the file is
                    // written to the current working directory.
                    File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "brisatec.profileunity.client.service.error.log"), ex.ToString());
                }

                return 1;
            }
            return 0;
        }
    }
}
