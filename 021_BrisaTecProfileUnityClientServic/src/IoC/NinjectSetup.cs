/*
 * Binds the settings manager, the service runner and the log manager as singletons, and gives the
 * log manager its level and file path.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.ServiceManager.IoC
{
    public class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            Bind<ISettingsManager>().To<SettingsManager>().InSingletonScope();
            // Resolved while the module loads, so the log level and the timestamped path are fixed
            // once as LogManager constructor arguments; this needs SettingsManager's own
            // dependencies bound by modules loaded earlier.
            var settingsManager = Kernel.Get<ISettingsManager>();
            Bind<IService>().To<Service>().InSingletonScope();
            Bind<ILogManager>().To<LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", settingsManager.LogLevel)
                .WithConstructorArgument("logPath", settingsManager.LogFileNameAndPathCalculated);
        }
    }
}
