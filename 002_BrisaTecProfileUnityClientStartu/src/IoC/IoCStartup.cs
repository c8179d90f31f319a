/*
 * Builds the Ninject kernel from an ordered list of modules. The interception module is added
 * first, and only when the configured log level is exactly "Debug".
 */
namespace BrisaTec.ProfileUnity.Client.Startup.IoC
{
    using System.Collections.Generic;
    using Framework.Interception;
    using Framework.IoC;
    using Ninject;
    using Ninject.Modules;
    using Properties;

    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            var kernelModules = new List<INinjectModule>();

            if (Settings.Default.LogLevel == "Debug")
            {
                kernelModules.Add(new DynamicProxyV2Module());
            }

            kernelModules.Add(new Framework.IoC.NinjectSetup());
            kernelModules.Add(new Common.IoC.NinjectSetup());
            kernelModules.Add(new NinjectSetup());
            // With extension loading turned off, the kernel loads only the modules collected in
            // this list.
            return new StandardKernel(new NinjectSettings {LoadExtensions = false}, kernelModules.ToArray());
        }
    }
}
