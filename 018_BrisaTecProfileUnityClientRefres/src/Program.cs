/*
 * Applies command-line arguments and then the config file to the default settings, builds the
 * Ninject kernel if none exists, logs debugging info and runs the UI refresh. It returns 0 on
 * success and 1 on any exception, which is logged through the kernel when it exists or otherwise
 * written to a temp-folder file.
 */
using System;
using System.IO;
using Ninject;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Refresh.IoC;

namespace BrisaTec.ProfileUnity.Client.Refresh
{
    internal class Program
    {
        /// <summary>
        /// Static and only created when null, so a kernel assigned beforehand is reused.
        /// </summary>
        internal static IKernel Kernel;

        /// <summary>
        /// The main entry point for the application for refreshing the user experience on the endpoint.
        /// </summary>
        internal static int Main(string[] args)
        {
            try
            {
                new CommandLineArgsManager().Map(args, ProfileUnity.Client.Refresh.Properties.Settings.Default);
                new ConfigFileManager().Update(ProfileUnity.Client.Refresh.Properties.Settings.Default);
                if (Kernel == null) Kernel = IoCStartup.Startup();

                Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());
                Kernel.Get<IRefreshUiElements>().Run();

                return 0;
            }
            catch (Exception e)
            {
                if (Kernel != null)
                {
                    Kernel.Get<ILogManager>().WriteFatal(e);
                    // Only one level of inner exception is logged.
                    if (e.InnerException != null)
                        Kernel.Get<ILogManager>().WriteFatal(e.InnerException);
                }
                else
                {
                    // With no temp variable, Path.Combine with "" yields the bare file name,
                    // written relative to the current directory.
                    File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "prou.net.refresh.error.log"), e.ToString());
                }
                return 1;
            }
        }

    }
}
