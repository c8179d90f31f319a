/*
 * Entry point for the command service process. It applies the command-line arguments and then the
 * config file to the default settings, builds the Ninject kernel once into a static field, and
 * logs debugging info. The switches /install and /uninstall register or remove the Windows service
 * and return 0. /debug runs the service in the console, and otherwise it runs as a Windows service
 * with the runner handed to the service object. An exception is logged as fatal through the kernel
 * if one exists, or written to a temp file, and the process returns 1.
 */
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.CmdService.IoC;
using BrisaTec.ProfileUnity.Client.CmdService.Properties;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Ninject;
using System;
using System.Linq;
using System.Configuration.Install;
using System.Reflection;

namespace BrisaTec.ProfileUnity.Client.CmdService
{
    internal class Program
    {
        internal static IKernel Kernel;

        internal static int Main(string[] args)
        {
            try
            {
                // Settings are updated before the kernel is created and before anything is logged.
                new CommandLineArgsManager().Map(args, Settings.Default);
                
                (new ConfigFileManager(null)).Update(Settings.Default, null);
                if (Kernel == null) Kernel = IoCStartup.Startup();
                Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());

                // Switches match case-insensitively at any position in args. /install is checked
                // first, so it wins if both install switches are given.
                var mInstall = args.FirstOrDefault(x => x.ToLower() == "/install");
                if (mInstall != null)
                {
                    ManagedInstallerClass.InstallHelper(new[] { "/LogFile=c:\\windows\\temp\\cmdservice.install.log", Assembly.GetExecutingAssembly().Location });
                    return 0;
                }

                var mUninstall = args.FirstOrDefault(x => x.ToLower() == "/uninstall");
                if (mUninstall != null)
                {
                    ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                    return 0;
                }

                var cmdService = Kernel.Get<ICmdService>();
                var log = Kernel.Get<ILogManager>();

                var mDebug = args.FirstOrDefault(x => x.ToLower() == "/debug");
                if (mDebug != null)
                {
                    log.WriteInfo("Starting in debug/console mode.");
                    new ServiceRunnerAsConsole(cmdService).Start(args);
                }
                else
                {
                    log.WriteInfo("Starting in windows service mode.");
                    var runService = new ServiceRunnerAsWindowsService(log, cmdService);
                    // The service object gets a reference to its runner before Run is called.
                    cmdService.Service = runService;
                    runService.Run();
                }
                log.WriteInfo("Exiting");

                return 0;
            }
            catch (Exception e)
            {
                if (Kernel != null)
                {
                    Kernel.Get<ILogManager>().WriteFatal(e);
                    if (e.InnerException != null)
                    {
                        Kernel.Get<ILogManager>().WriteFatal(e.InnerException);
                    }
                }
                else
                {
                    // Without a kernel there is no logger, so the error goes to a fixed file name
                    // in %temp%. If temp is unset, Path.Combine with an empty folder leaves a bare
                    // name relative to the working directory.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable("temp")??"", "prou.net.cmdservice.error1.log"), e.ToString());
                }
            }
            // Reached only after the catch block has handled an exception.
            return 1;
        }
    }
}
