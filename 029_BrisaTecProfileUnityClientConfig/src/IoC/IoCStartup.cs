/*
 * Builds the Ninject kernel from the framework module and this assembly's module. Interception is
 * added only when the saved log level is exactly "Debug", a case-sensitive match.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;

// ReSharper disable RedundantNameQualifier
namespace BrisaTec.ProfileUnity.Client.Configure.IoC
{
    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            var ninjectModules = new List<INinjectModule>();

            // wire up ninject interception if Debug
            if (Properties.Settings.Default.LogLevel == "Debug")
            {
                ninjectModules.Add(new DynamicProxyV2Module());
            }

            ninjectModules.Add(new Framework.IoC.NinjectSetup());
            ninjectModules.Add(new NinjectSetup());

            // With extension loading off, the kernel gets only the modules listed here, and the
            // framework module is passed ahead of the local one.
            var ninjectSettings = new NinjectSettings() { LoadExtensions = false };
            var kernel = new StandardKernel(ninjectSettings, ninjectModules.ToArray());

            return kernel;
        }
    }
}
