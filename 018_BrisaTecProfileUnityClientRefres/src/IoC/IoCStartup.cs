using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Refresh.Properties;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Refresh.IoC
{
    internal static class IoCStartup
    {
        /// <summary>
        /// Reads Settings.Default directly, so it must run after command-line and config values are
        /// applied.
        /// </summary>
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();
            // The proxy module is added only when LogLevel is exactly "Debug" (case-sensitive),
            // which is also the default.
            if (Settings.Default.LogLevel == "Debug")
                modules.Add(new DynamicProxyV2Module());

            modules.Add(new Framework.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());

            return new StandardKernel(new NinjectSettings {LoadExtensions = false}, modules.ToArray());
        }
    }
}
