using System;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Misc;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Splash.Interface;
using BrisaTec.ProfileUnity.Client.Splash.IoC;
using BrisaTec.ProfileUnity.Client.Splash.Properties;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Splash
{
    /// <summary>
    /// The splash program: started by the client's SplashExeCommand with /LogLevel and /LogPath, it
    /// shows the splash form until the client kills it.
    /// </summary>
    internal class SplashProgram : ProgramBase
    {
        /// <summary>The kernel SplashManager hands to the form.</summary>
        internal static IKernel MyKernel;

        /// <summary>
        /// The splash form runs on this thread, and Windows Forms needs it to be single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        internal static new int Main(string[] args)
        {
            // Through SplashProgram, the name Main finds this static method, which hides
            // ProgramBase's. The cast reaches ProgramBase's Main instead.
            return ((ProgramBase)new SplashProgram()).Main(args);
        }

        protected override string LastChanceLogName => "splash.error.log";

        protected override void ArgsIntoSettings(string[] args)
        {
            new CommandLineArgsManager().Map(args, Settings.Default);
        }

        protected override void CommonConfigIntoSettings()
        {
            new ConfigFileManager(null).Update(Settings.Default);
        }

        protected override void KernelStartup()
        {
            // Both fields hold the same kernel, so the form gets the one the program resolves
            // from.
            Kernel = MyKernel = IoCStartup.Startup();
        }

        protected override void LogHeader(string[] args)
        {
            Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<IConfigurationManager>());
        }

        protected override int Run(string[] args)
        {
            // Whenever the splash manager returns, the exit code is 0.
            Kernel.Get<ISplashManager>().Run();
            return 0;
        }
    }
}
