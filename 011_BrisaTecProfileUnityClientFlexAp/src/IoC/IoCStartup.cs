/*
 * Builds the Ninject kernel from an explicit module list: an interception module only for debug
 * logging, then the framework, common and this tool's own bindings.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using Ninject;
using Ninject.Modules;
using BrisaTec.ProfileUnity.Client.FlexAppCleanup.Properties;

namespace BrisaTec.ProfileUnity.Client.FlexAppCleanup.IoC
{
    internal static class IoCStartup
    {
        public static IKernel Startup()
        {
            var modules = new List<INinjectModule>();
            // This is an exact, case-sensitive match. Settings.Default must already hold the
            // command-line and config values, so this runs only after Main has mapped them.
            if (Settings.Default.LogLevel == "Debug")
            {
                modules.Add(new DynamicProxyV2Module());
            }
            modules.Add(new Framework.IoC.NinjectSetup());
            modules.Add(new Common.IoC.NinjectSetup());
            modules.Add(new NinjectSetup());
            return new StandardKernel(new NinjectSettings {LoadExtensions = false}, modules.ToArray());
        }
    }
}
