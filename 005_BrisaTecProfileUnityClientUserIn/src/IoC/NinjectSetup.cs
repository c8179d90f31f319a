/*
 * Registers UserInit's services with Ninject. Most are singletons. Settings are split into a
 * per-request binding and a shared cloud-credential instance. LogManager takes its log level and
 * path from settings read while this module loads.
 */
using Ninject;
using Ninject.Modules;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;

namespace BrisaTec.ProfileUnity.Client.UserInit.IoC
{
    public class NinjectSetup : NinjectModule
    {
        /// <summary>
        /// Load the bindings
        /// </summary>
        public override void Load()
        {
            // Singleton scope gives one instance per kernel, shared by every consumer.
            this.Bind<IComputerInfo>().To<ComputerInfo>().InSingletonScope();
            this.Bind<IRegistryManager>().To<RegistryManager>().InSingletonScope();
            this.Bind<IRegistryConfigurationManager>().To<RegistryConfigurationManager>().InSingletonScope();
            this.Bind<IWmiManager>().To<WmiManager>().InSingletonScope();
            this.Bind<IEnvironmentVariableTranslator>().To<EnvironmentVariableTranslator>().InSingletonScope();
            this.Bind<ILogDebuggingInfo>().To<LogDebuggingInfo>().InSingletonScope();
            this.Bind<IShimInitManager>().To<ShimInitManager>().InSingletonScope();
            this.Bind<IClientExeCommand>().To<ClientExeCommand>().InSingletonScope();
            this.Bind<ITriggerExeCommand>().To<TriggerExeCommand>().InSingletonScope();
            this.Bind<IAppPaths>().To<AppPaths>().InSingletonScope();
            this.Bind<ICommandLineManager>().To<CommandLineManager>().InSingletonScope();
            this.Bind<ISplashExeCommand>().To<SplashExeCommand>().InSingletonScope();

            // This binding has no scope, so each request for ISettingsManager or IAppPathSettings
            // builds a new SettingsManager.
            this.Bind<ISettingsManager, IAppPathSettings>().To<SettingsManager>();
            // These three interfaces share one singleton SettingsManager, separate from the
            // instances that the binding above creates.
            this.Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<SettingsManager>().InSingletonScope();

            // Transient binding, so each injection gets a new Log.
            this.Bind<BrisaTec.Sys.Io.Cloud.ILog>().To<Log>();
            // Kernel.Get runs now, during Load, and not when a LogManager is first requested. The
            // ISettingsManager binding must therefore already exist, and everything
            // SettingsManager's constructor needs must already be bound. Each call builds its own
            // SettingsManager, and both values stay fixed for the singleton's lifetime.
            this.Bind<ILogManager>().To<LogManager>()
                .InSingletonScope()
                .WithConstructorArgument("logLevelString", this.Kernel.Get<ISettingsManager>().LogLevel)
                .WithConstructorArgument("logPath", this.Kernel.Get<ISettingsManager>().LogFileNameAndPathCalculated);
        }
    }
}
