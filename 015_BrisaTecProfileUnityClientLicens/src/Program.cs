/*
 * Entry point of the licensing service: applies config file settings, builds the Ninject kernel,
 * then installs, uninstalls or runs the service. Switches supply a message-queue connection string
 * and a file path, and both are bound into a singleton message client before the registry watcher
 * starts. /debug runs the service as a console app with a test message manager; otherwise it runs
 * as a Windows service. An exception is logged as fatal, or written to a file in TEMP if the
 * kernel was never built, and the process returns 1.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.License.Service.Framework;
using BrisaTec.ProfileUnity.Client.License.Service.IoC;
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    class Program
    {
        /// <summary>
        /// Built in Main only when still null, so a kernel assigned beforehand is reused instead of
        /// being created by IoCStartup.
        /// </summary>
        internal static IKernel Kernel;

        internal static int Main(string[] args)
        {
            try
            {
                new ConfigFileManager().Update(Properties.Settings.Default);

                if (Kernel == null) Kernel = IoCStartup.Startup();
                Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());

                if (args.FirstOrDefault(x => x.ToLower() == "/install") != null)
                {
                    ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
                    return 0;
                }

                if (args.FirstOrDefault(x => x.ToLower() == "/uninstall") != null)
                {
                    ManagedInstallerClass.InstallHelper(new[]
                        { "/u", Assembly.GetExecutingAssembly().Location });
                    return 0;
                }

                var connectionString = string.Empty;
                // The bare '/c' must appear as its own argument; the value then comes from a
                // separate '/c:value' argument, matched case-sensitively. Example: '/c' plus
                // '/c:host=mq1' gives 'host=mq1'. With no '/c:' argument the result is null.
                if (args.FirstOrDefault(x => x.ToLower() == "/c") != null)
                    connectionString = (from arg in args
                            where arg.StartsWith("/c:")
                            select arg.Substring(3, arg.Length - 3)
                        ).FirstOrDefault();

                var configFile = string.Empty;
                // Same scheme for the file path, except that '/L' and '/L:' are both matched
                // ignoring case.
                if (args.FirstOrDefault(x => x.ToUpperInvariant() == "/L") != null)
                    configFile = (from arg in args
                            where arg.StartsWith("/L:", StringComparison.InvariantCultureIgnoreCase)
                            select arg.Substring(3, arg.Length - 3)
                        ).FirstOrDefault();

                var connection = Tuple.Create(connectionString, configFile);
                // The binding must be registered before the first Get, so the Tuple reaches the
                // constructor. The connection string file is loaded before the registry watcher
                // starts.
                Kernel.Bind<IMessageManagerClient>().To<MessageManagerClient>().InSingletonScope()
                    .WithConstructorArgument(connection);
                Kernel.Get<IMessageManagerClient>().LoadConnectionStringFile();
                Kernel.Bind<IMqConnectionRegWatcher>().To<MqConnectionRegWatcher>().InSingletonScope();
                Kernel.Get<IMqConnectionRegWatcher>().Watch();

                var logManager = Kernel.Get<ILogManager>();
                var service = Kernel.Get<ILicenseService>();
                var messageManagerClient = Kernel.Get<IMessageManagerClient>();
                if (args.FirstOrDefault(x => x.ToLower() == "/debug") != null)
                {
                    Kernel.Bind<IMessageTestManager>().To<MessageTestManager>().InSingletonScope();
                    var messageManagerTest = Kernel.Get<IMessageTestManager>();
                    logManager.WriteInfo("Starting in debug/console mode.");
                    new ServiceRunnerAsConsole(service, logManager, messageManagerClient, messageManagerTest).Start(
                        args);
                }
                else
                {
                    logManager.WriteInfo("Starting in windows service mode.");
                    new ServiceRunnerAsWindowsService(service, logManager).Run();
                }

                logManager.WriteInfo("Exiting");
                return 0;
            }
            catch (Exception ex)
            {
                // Kernel is null only when the config update or IoCStartup threw, so no log
                // manager exists. If TEMP is unset, Path.Combine yields the bare file name, and
                // the file lands in the working directory.
                if (Kernel != null)
                {
                    var logManager = Kernel.Get<ILogManager>();
                    logManager.WriteFatal(ex);
                    if (ex.InnerException != null) logManager.WriteFatal(ex.InnerException);
                }
                else
                {
                    var tempPath = Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "",
                        "brisatec.profileunity.license.service.error.log");
                    File.WriteAllText(tempPath, ex.ToString());
                }

                return 1;
            }
        }
    }
}
