using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.FlexApp.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.FlexApp.IoC
{
    internal static class IoCStartup
    {
        /// <summary>
        /// Builds the kernel from the current settings, so command-line and config-file overrides
        /// must already be applied.
        /// </summary>
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();
            // Case-sensitive: only "Debug" adds the interception module that [Log] needs.
            if (Settings.Default.LogLevel == "Debug")
            {
                modules.Add(new DynamicProxyV2Module());
            }
            modules.Add(new Framework.IoC.NinjectSetup());
            modules.Add(new Common.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, modules.ToArray());

            // The tool's own settings and log manager; programs loading only NinjectSetup bind
            // their own.
            kernel.Bind<ISettingsManager, IAppPathSettings>().To<SettingsManager>();
            kernel.Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<SettingsManager>().InSingletonScope();
            // The log file name is calculated once, here, so one run writes one file.
            kernel.Bind<ILogManager>()
                .To<LogManager>()
                .InSingletonScope()
                .WithConstructorArgument("logLevelString", kernel.Get<ISettingsManager>().LogLevel)
                .WithConstructorArgument("logPath", kernel.Get<ISettingsManager>().LogFileNameAndPathCalculated);
            return kernel;
        }
    }
}
