/*
 * Registers this program's services: settings, a single log manager and the main runner.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.RunOnce;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.RunOnce.IoC
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            // This binding uses the default transient scope, so each resolution through these
            // interfaces builds a new settings manager.
            Bind<ISettingsManager, IAppPathSettings>().To<SettingsManager>();
            // This is a separate binding, so these three interfaces share one instance, which is
            // distinct from the transient ones above.
            Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<SettingsManager>().InSingletonScope();

            // Both arguments are resolved while the module loads, so the log file name is fixed
            // when the kernel is created, timestamp included. This depends on the settings binding
            // above already being registered.
            Bind<ILogManager>().To<LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", Kernel.Get<ISettingsManager>().LogLevel)
                .WithConstructorArgument("logPath", Kernel.Get<ISettingsManager>().LogFile);

            Bind<IMain>().To<Main>();
        }
    }
}
