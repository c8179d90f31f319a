using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Logoff.IoC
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
            // Only the exact, case-sensitive value "Debug" loads the interception module.
            if (Settings.Default.LogLevel == "Debug")
            {
                modules.Add(new DynamicProxyV2Module());
            }

            modules.Add(new Framework.IoC.NinjectSetup());
            modules.Add(new Common.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());
            // Extension auto-loading is off, so only the modules listed here are loaded.
            return new StandardKernel(new NinjectSettings { LoadExtensions = false }, modules.ToArray());
        }
    }
}
