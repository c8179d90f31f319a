/*
 * Builds the Ninject kernel from an ordered list of modules with extension auto-loading turned
 * off. The interception module is added only when the log level setting is "Debug", followed by
 * the framework, common and local setup modules. The local module resolves ISettingsManager while
 * it loads, so SettingsManager's constructor dependencies must already be resolvable at that
 * point.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.CompactVHD.IoC
{
    internal static class IoCStartup
    {
        /// <summary>
        /// Set up Ninject
        /// </summary>
        /// <returns>IKernel</returns>
        public static IKernel Startup()
        {
            // Create our Setup modules list
            var modules = new List<INinjectModule>();

            // The comparison is exact and case-sensitive on the raw setting, so "debug" passes
            // SettingsManager's case-insensitive check but does not add the proxy module.
            if (Properties.Settings.Default.LogLevel == "Debug")
                modules.Add(new DynamicProxyV2Module());

            modules.Add(new global::BrisaTec.ProfileUnity.Client.Framework.IoC.NinjectSetup());
            modules.Add(new global::BrisaTec.ProfileUnity.Client.Common.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());

            // Add our commands to IKernel container
            return new StandardKernel(new NinjectSettings { LoadExtensions = false }, modules.ToArray());
        }
    }

    internal class NinjectSetup: NinjectModule
    {
        public override void Load()
        {
            this.Bind<ISettingsManager>().To<SettingsManager>();
            // LogLevel and LogFile are read once, while this module loads, so the singleton log
            // manager keeps the timestamped file name from that moment. If either getter throws,
            // building the kernel fails.
            this.Bind<ILogManager>().To<LogManager>().InSingletonScope()
                .WithConstructorArgument("logLevelString", Kernel.Get<ISettingsManager>().LogLevel)
                .WithConstructorArgument("logPath", Kernel.Get<ISettingsManager>().LogFile);
            this.Bind<ICompactVHDs>().To<CompactVHDs>();
            this.Bind<ICompactOneFile>().To<CompactOneFile>();
        }
    }
}
