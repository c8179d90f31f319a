namespace BrisaTec.ProfileUnity.Client.Startup.IoC
{
    using Apps;
    using Common.Credential.AmazonS3;
    using Common.Credential.Azure;
    using Common.Credential.Google;
    using Common.Files;
    using Base;
    using Framework.Common;
    using Framework.Logging;
    using Framework.Ms.Win32.Registry;
    using Framework.Sys;
    using Framework.Sys.Info;
    using Ninject;
    using Ninject.Modules;
    using Utility;
    using v2.Utility;
    using v2.app.Misc;

    internal partial class NinjectSetup : NinjectModule
    {

        /// <summary>
        /// Bindings without InSingletonScope are transient, so each request creates a new instance.
        /// </summary>
        public override void Load()
        {
            // Both interfaces bind to one transient type, so resolving each interface yields a
            // separate ConfigurationManager.
            Bind<IConfigurationManager, IAppPathSettings>().To<ConfigurationManager>();
            // It also holds the cloud settings Common's credential managers ask for.
            Bind<IS3Settings, IAzureSettings, IGoogleSettings>().To<ConfigurationManager>();
            Bind<IComputerOptimizer>().To<ComputerOptimizer>();
            Bind<IDownloadManager>().To<DownloadManager>();
            Bind<IDownloadDotNetManager>().To<DownloadDotNetManager>();
            Bind<IElevationManager>().To<ElevationManager>().InSingletonScope();
            Bind<IFlexAppManager>().To<FlexAppManager>().InSingletonScope();
            Bind<IProfileManager>().To<ProfileManager>().InSingletonScope();
            Bind<IStartupManager>().To<StartupManager>().InSingletonScope();
            Bind<IClientDotNetManager>().To<ClientDotNetManager>().InSingletonScope();
            Bind<IServiceCredentialFileManager>().To<ServiceCredentialFileManager>().InSingletonScope();
            Bind<IStartMenuManager>().To<StartMenuManager>().InSingletonScope();
            Bind<IProfileDiskConfigManager>().To<ProfileDiskConfigManager>().InSingletonScope();
            Bind<IAddRemoveProgramsManager>().To<AddRemoveProgramsManager>().InSingletonScope();
            // The v2 pieces the v1 managers call.
            Bind<IFileInstaller>().To<FileInstaller>().InSingletonScope();
            Bind<IUpdateAgentsJson>().To<UpdateAgentsJson>().InSingletonScope();
            // The v2 steps that read the installer options 014 writes; Deploy runs them last.
            Bind<IStandAloneRegSettings>().To<StandAloneRegSettings>().InSingletonScope();
            Bind<IStandAloneLogoffScripting>().To<StandAloneLogoffScripting>().InSingletonScope();
            Bind<ISourceCleanup>().To<SourceCleanup>().InSingletonScope();
            // Common's config file the FlexApp step edits; Common's own module leaves it unbound.
            Bind<IVirtFsServiceExeConfig>().To<VirtFsServiceExeConfig>();

            // The log level and path are captured once here and fixed for the kernel's lifetime.
            // They come from a ConfigurationManager built without its file manager: that one logs
            // through the ILogManager bound here, and the two values never touch it.
            var configurationManager = new ConfigurationManager(Kernel.Get<IComputerInfo>(), null,
                Kernel.Get<IEnvironmentVariableTranslator>(), Kernel.Get<IRegistryManager>());
            Bind<ILogManager>().To<LogManager>()
                   .InSingletonScope()
                   .WithConstructorArgument("logLevelString", configurationManager.LogLevel)
                   .WithConstructorArgument("logPath", configurationManager.LogFileNameAndPathCalculated);

        }
    }
}
