/*
 * Builds the Ninject kernel from an explicit module list, putting an interception module first
 * only when debug logging is configured.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.ServiceManager.Properties;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.ServiceManager.IoC
{
    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();
            // Reads the settings directly, so command-line mapping must already have happened
            // before this runs; the comparison is case-sensitive, so "debug" does not match.
            if (Settings.Default.LogLevel == "Debug")
            {
                modules.Add(new DynamicProxyV2Module());
            }
            modules.Add(new BrisaTec.ProfileUnity.Client.Framework.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());

            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, modules.ToArray());

            return kernel;
        }
    }
}
