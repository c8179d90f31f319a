/*
 * Builds the Ninject kernel from an explicit list of modules: interception only under debug
 * logging, then the shared Common bindings, then this project's bindings.
 */
using System.Collections.Generic;
using Ninject;
using Ninject.Modules;
using BrisaTec.ProfileUnity.Client.Framework.Interception;

namespace BrisaTec.ProfileUnity.Client.UserInit.IoC
{
    internal static class IoCStartup
    {
        /// <summary>
        /// The startup.
        /// </summary>
        /// <returns>Ninject IKernel Object</returns>
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();

            // This is an exact, case-sensitive match, so "debug" does not enable interception.
            if (Properties.Settings.Default.LogLevel == "Debug")
                modules.Add(new DynamicProxyV2Module());

            modules.Add(new BrisaTec.ProfileUnity.Client.Common.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());

            // With LoadExtensions set to false, Ninject does not scan for extension assemblies, so
            // only the listed modules load.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, modules.ToArray());

            return kernel;
        }
    }
}
