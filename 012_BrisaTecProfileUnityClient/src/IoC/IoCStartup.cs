/*
 * Builds the application's Ninject kernel from a fixed, ordered list of modules: an interception
 * module only when the raw LogLevel setting is exactly "Debug", followed by four NinjectSetup
 * modules from separate namespaces, with extension auto-loading turned off.
 */
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using Ninject;
using Ninject.Modules;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.IoC
{
    static class IoCStartup
    {
        public static IKernel Startup()
        {
            List<INinjectModule> modules = new List<INinjectModule>();

            // add the AOP Library only in debug mode
            if (Properties.Settings.Default.LogLevel == "Debug") {
                modules.Add(new DynamicProxyV2Module());
            }

            modules.Add(new Framework.IoC.NinjectSetup());
            modules.Add(new Common.IoC.NinjectSetup());
            modules.Add(new FlexApp.IoC.NinjectSetup());
            modules.Add(new BrisaTec.ProfileUnity.Client.IoC.NinjectSetup());

            return new StandardKernel(
                new NinjectSettings()
                {
                    LoadExtensions = false
                },
                modules.ToArray());
        }
    }
}
