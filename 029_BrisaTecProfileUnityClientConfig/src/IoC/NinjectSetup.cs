/*
 * Registers this tool's services and builds the log manager from settings read while the module
 * loads.
 */
using BrisaTec.ProfileUnity.Client.Configure.Files;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Configure.IoC
{
    public class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            // setup settings manager
            Bind<ISettingsManager, Framework.Common.IAppPathSettings>().To<SettingsManager>();
            
            // use the settings manager to setup the log manager
            var settingsManager = Kernel.Get<ISettingsManager>();

            Bind<ILogManager>()
                .To<LogManager>()
                .InSingletonScope()
                .WithConstructorArgument("logLevelString", settingsManager.LogLevel)
                .WithConstructorArgument("logPath", settingsManager.LogFileNameAndPathCalculated);

            Bind<IConfigureClient>().To<ConfigureClient>();

            Bind<IClientExeConfig>().To<ClientExeConfig>();
            Bind<ICommonConfig>().To<CommonConfig>();
            Bind<IBrisatecXml>().To<BrisatecXml>();
            Bind<ILog4NetExeConfig>().To<Log4NetExeConfig>();
        }
    }
}
