/*
 * Builds the Ninject kernel for this tool. It loads the framework's module first and then this
 * assembly's module, and turns off automatic extension loading.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.LouZip.IoC
{
    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>
            {
                new Framework.IoC.NinjectSetup(),
                new NinjectSetup()
            };

            var kernel = new StandardKernel(
                new NinjectSettings { LoadExtensions = false },
                modules.ToArray());

            return kernel;
        }
    }
}
