/*
 * Builds the Ninject kernel from the framework and common modules, plus an interception module
 * only when the configured log level is exactly "Debug", and then adds this project's bindings
 * directly. The log manager's level and file path are read from settings once, at binding time.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Common;

using Ninject;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Syntax;

namespace BrisaTec.ProfileUnity.Client.Service.IoC
{
    static class IoCStartup
    {
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();

            if (Properties.Settings.Default.LogLevel == "Debug")
            {
                modules.Add(new BrisaTec.ProfileUnity.Client.Framework.Interception.DynamicProxyV2Module());
            }

            modules.Add(new BrisaTec.ProfileUnity.Client.Framework.IoC.NinjectSetup());
            modules.Add(new Common.IoC.NinjectSetup());

            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, modules.ToArray());

            var ns = new NinjectSetup();
            ns.Load(kernel);

            return kernel;
        }
    }

    public class NinjectSetup
    {
        public void Load(IKernel kernel)
        {
            kernel.Bind<ISettingsManager, IAppPathSettings>().To<SettingsManager>();
            // SettingsManager has no scope here, so each resolve creates a new instance; every
            // instance reads the shared Settings.Default, so they report the same values.
            kernel.Bind<Common.Credential.AmazonS3.IS3Settings, Common.Credential.Google.IGoogleSettings, Common.Credential.Azure.IAzureSettings>().To<SettingsManager>();

            var settingsManager = kernel.Get<ISettingsManager>();

            // LogFile embeds the current time when no log name is set, so reading it once here
            // fixes one file name in the singleton for the whole process.
            kernel.Bind<BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager>().To<BrisaTec.ProfileUnity.Client.Framework.Logging.LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", settingsManager.LogLevel).WithConstructorArgument("logPath", settingsManager.LogFile);

            kernel.Bind<IClientService>().To<ClientService>().InSingletonScope();
        }
    }
}
