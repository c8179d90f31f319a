/*
 * Builds the dependency-injection kernel from an ordered list of modules, and adds the
 * interception module first only at the debug log level.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.IoC;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.RunOnce.Properties;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.RunOnce.IoC
{
    // ReSharper disable once UnusedMember.Global
    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();
            // This is an exact, case-sensitive match against the setting, so the setting must
            // already hold its final value when this runs.
            if (Settings.Default.LogLevel == "Debug")
                modules.Add(new DynamicProxyV2Module());

            modules.Add(new Framework.IoC.NinjectSetup());
            modules.Add(new Common.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());

            // Extension scanning is off, so only the modules listed here are loaded.
            var kernel = new StandardKernel(new NinjectSettings {LoadExtensions = false}, modules.ToArray());
            return kernel;
        }
    }
}
