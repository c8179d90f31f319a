namespace BrisaTec.ProfileUnity.Client.Startup.IoC
{
    using Apps;
    using Base;
    using Framework.Common;
    using Framework.Logging;
    using Ninject;
    using Ninject.Modules;
    using Utility;

    internal class NinjectSetup : NinjectModule
    {

        /// <summary>
        /// Bindings without InSingletonScope are transient, so each request creates a new instance.
        /// </summary>
        public override void Load()
        {
            // Both interfaces bind to one transient type, so resolving each interface yields a
            // separate ConfigurationManager.
            Bind<IConfigurationManager, IAppPathSettings>().To<ConfigurationManager>();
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
            Bind<IDotNetFrameworkManager>().To<DotNetFrameworkManager>().InSingletonScope();
            Bind<IAddRemoveProgramsManager>().To<AddRemoveProgramsManager>().InSingletonScope();

            // Kernel.Get runs while the module loads, so IConfigurationManager must already be
            // bound above. The log level and path are captured once here and fixed for the
            // kernel's lifetime. Each Get call builds its own transient ConfigurationManager.
            Bind<ILogManager>().To<LogManager>()
                   .InSingletonScope()
                   .WithConstructorArgument("logLevelString", Kernel.Get<IConfigurationManager>().LogLevel)
                   .WithConstructorArgument("logPath",
                       Kernel.Get<IConfigurationManager>().LogFileNameAndPathCalculated);

        }
    }
}
