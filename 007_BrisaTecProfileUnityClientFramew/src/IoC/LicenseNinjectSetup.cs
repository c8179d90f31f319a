/*
 * Registers nine interface-to-implementation bindings with a Ninject kernel, covering paths,
 * services, registry, WMI, computer info, logging and environment variable translation, so that
 * consumers can request these interfaces and receive the concrete classes.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Framework.IoC
{
    public class LicenseNinjectSetup : NinjectModule
    {
        /// <summary>
        /// The Ninject kernel calls this once when the module is loaded, before any of these
        /// interfaces can be resolved.
        /// </summary>
        public override void Load()
        {
            // No scope is set on any binding, so Ninject's default transient scope gives each
            // request its own new instance.
            Bind<IAppPaths>().To<AppPaths>();
            Bind<IServiceManager>().To<ServiceManager>();
            Bind<IRegistryManager>().To<RegistryManager>();
            Bind<IWmiManager>().To<WmiManager>();
            Bind<IComputerInfo>().To<ComputerInfo>();
            Bind<ILogInterceptor>().To<LogInterceptor>();
            Bind<ILogDebuggingInfo>().To<LogDebuggingInfo>();
            Bind<IEnvironmentVariableTranslator>().To<EnvironmentVariableTranslator>();
            Bind<IRegistryConfigurationManager>().To<RegistryConfigurationManager>();
        }
    }
}
