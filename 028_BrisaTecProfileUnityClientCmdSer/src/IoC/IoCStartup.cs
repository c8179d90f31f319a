/*
 * Builds the Ninject kernel from shared library modules plus this service's own bindings, with
 * automatic extension loading turned off. An interception module is added first, and only when the
 * LogLevel setting is exactly "Debug". The service's bindings are applied after the kernel exists,
 * so they can resolve what the modules registered.
 */
using BrisaTec.ProfileUnity.Client.Common.IoC;
using BrisaTec.ProfileUnity.Client.FlexApp.IoC;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.CmdService.IoC
{
    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();
            // Ordinal, case-sensitive comparison: "debug" does not enable the interception module.
            if (CmdService.Properties.Settings.Default.LogLevel == "Debug")
            {
                modules.Add(new DynamicProxyV2Module());
            }
            modules.Add(new global::BrisaTec.ProfileUnity.Client.FlexApp.IoC.NinjectSetup());
            modules.Add(new global::BrisaTec.ProfileUnity.Client.Framework.IoC.NinjectSetup());
            modules.Add(new global::BrisaTec.ProfileUnity.Client.Common.IoC.NinjectSetup());
            var kernel = new StandardKernel(new NinjectSettings {LoadExtensions = false}, modules.ToArray());
            // This NinjectSetup is the local class, not an INinjectModule, so it is applied by
            // calling Load directly.
            new NinjectSetup().Load(kernel);
            return kernel;
        }
    }
}
