/*
 * Builds the Ninject kernel for the splash program. IoCStartup.Startup assembles the module list,
 * and NinjectSetup.Load registers each service as a singleton. The debug interception module is
 * added only when the stored log level is exactly "Debug". Within Load, one registration reads
 * settings from the kernel while loading is still under way, so the order of the bindings matters.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Splash.Interface;
using Ninject;
using Ninject.Modules;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Splash.IoC
{
    internal static class IoCStartup
    {
        //Called at startup.
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();

            // Reads the application settings directly because no kernel, and so no
            // IConfigurationManager, exists yet; the comparison is case-sensitive, so "debug" does
            // not add the module.
            if (Properties.Settings.Default.LogLevel == "Debug")
            {
                modules.Add(new DynamicProxyV2Module());
            }

            modules.Add(new NinjectSetup());

            // LoadExtensions = false stops Ninject from scanning for extension assemblies, so
            // interception comes only from the module added explicitly above.
            var kernel = new StandardKernel(
                new NinjectSettings {LoadExtensions = false},
                modules.ToArray());

            return kernel;
        }
    }

    internal class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            // One binding serves both interfaces, so a request for IConfigurationManager or
            // IAppPathSettings resolves through the same singleton registration of
            // ConfigurationManager.
            Bind<IConfigurationManager, IAppPathSettings>().To<ConfigurationManager>().InSingletonScope();
            Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<ConfigurationManager>().InSingletonScope();
            Bind<IComputerInfo>().To<ComputerInfo>().InSingletonScope();
            Bind<IRegistryManager>().To<RegistryManager>().InSingletonScope();
            Bind<IRegistryConfigurationManager>().To<RegistryConfigurationManager>().InSingletonScope();
            Bind<IWmiManager>().To<WmiManager>().InSingletonScope();
            Bind<IFileManager>().To<FileManager>().InSingletonScope();

            /*relative your env variables such as %windir%*/
            Bind<IEnvironmentVariableTranslator>().To<EnvironmentVariableTranslator>().InSingletonScope();

            Bind<ILogDebuggingInfo>().To<LogDebuggingInfo>().InSingletonScope();

            Bind<ICommandLineManager>().To<CommandLineManager>().InSingletonScope();

            Bind<IServiceManager>().To<ServiceManager>().InSingletonScope();

            Bind<ISplashManager>().To<SplashManager>().InSingletonScope();
            // Kernel.Get runs while Load is still registering, so the IConfigurationManager
            // binding above must come first; the log level and log path are read once here and
            // fixed as constructor arguments for the LogManager singleton.
            Bind<ILogManager>().To<LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", Kernel.Get<IConfigurationManager>().LogLevel).WithConstructorArgument("logPath", Kernel.Get<IConfigurationManager>().LogFileNameAndPathCalculated);
        }
    }
}
