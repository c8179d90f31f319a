using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Refresh.IoC
{
    internal class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            Bind<ISettingsManager>().To<SettingsManager>();

            // Kernel.Get runs while this module loads, so the Framework module must be loaded
            // first. The log file name is fixed once here and kept by the singleton LogManager.
            Bind<ILogManager>().To<LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", Kernel.Get<ISettingsManager>().LogLevel)
                .WithConstructorArgument("logPath", Kernel.Get<ISettingsManager>().LogFile);

            Bind<IRefreshUiElements>().To<RefreshUiElements>();
        }
    }
}
