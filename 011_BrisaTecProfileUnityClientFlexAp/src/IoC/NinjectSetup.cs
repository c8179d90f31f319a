/*
 * Binds the tool's settings and logger; the log manager is a singleton built from settings that
 * are resolved during loading.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;

namespace BrisaTec.ProfileUnity.Client.FlexAppCleanup.IoC
{
    internal class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            Bind<ISettingsManager, IAppPathSettings>()
                .To<SettingsManager>();
            Bind<IS3Settings, IGoogleSettings, IAzureSettings>()
                .To<SettingsManager>().InSingletonScope();
            // Both arguments are evaluated once while Load runs, so the log file name and its
            // timestamp are fixed at that moment. This needs SettingsManager's dependencies to be
            // bound already.
            Bind<ILogManager>()
                .To<LogManager>()
                .InSingletonScope()
                .WithConstructorArgument("logLevelString", Kernel.Get<ISettingsManager>().LogLevel)
                .WithConstructorArgument("logPath", Kernel.Get<ISettingsManager>().LogFile);
        }
    }
}
