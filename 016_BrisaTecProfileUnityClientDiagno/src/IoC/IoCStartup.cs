/*
 * Creates the dependency-injection container for the diagnostic tool: one Ninject StandardKernel
 * loaded with five setup modules, four from other client assemblies plus this assembly's own. The
 * caller then resolves its services from the returned kernel.
 */
using Ninject;
using Ninject.Modules;
using FrameworkIoC = BrisaTec.ProfileUnity.Client.Framework.IoC;
using CommonIoC = BrisaTec.ProfileUnity.Client.Common.IoC;
using FlexAppIoC = BrisaTec.ProfileUnity.Client.FlexApp.IoC;
using ClientIoC = BrisaTec.ProfileUnity.Client.IoC;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.IoC
{
    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            // Extension auto-loading is switched off, so bindings come only from the modules
            // listed below.
            var settings = new NinjectSettings { LoadExtensions = false };
            var kernel = new StandardKernel(
                settings,
                new INinjectModule[]
                {
                    new FrameworkIoC.NinjectSetup(),
                    new CommonIoC.NinjectSetup(),
                    new FlexAppIoC.NinjectSetup(),
                    new ClientIoC.NinjectSetup(),
                    new NinjectSetup()
                }
                );
            return kernel;
        }
    }
}
