/*
 * Entry point that hands control to a ProgramBase subclass whose overrides load command-line
 * arguments and a shared config file into the application settings, build the dependency
 * container, log a header and run the shim. Kernel is set only by KernelStartup, so LogHeader and
 * Run must be called after it. Run turns the settings into a ShimInitType and forwards the
 * remaining settings to the resolved IShimInitManager, whose int it returns.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Misc;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.UserInit.IoC;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.UserInit
{
    internal class Program
    {
        internal static int Main(string[] args)
        {
            return new UserInitProgram().Main(args);
        }
    }

    public class UserInitProgram : ProgramBase
    {
        protected override string LastChanceLogName => "userinit.error.log";

        protected override void ArgsIntoSettings(string[] args)
        {
            var commandLineArgsManager = new CommandLineArgsManager();
            commandLineArgsManager.Map(args, Properties.Settings.Default);
        }

        protected override void CommonConfigIntoSettings()
        {
            var configFileManager = new ConfigFileManager(null);
            configFileManager.Update(Properties.Settings.Default);
        }

        protected override void KernelStartup()
        {
            Kernel = IoCStartup.Startup();
        }

        protected override void LogHeader(string[] args)
        {
            Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<ISettingsManager>());
        }

        protected override int Run(string[] args)
        {
            var settingsManager = (Kernel.Get<ISettingsManager>());
            var logManager = Kernel.Get<ILogManager>();

            // Parsing ignores case, so a setting of "rdpinit" yields ShimInitType.RdpInit. Any
            // name that fails to parse becomes Unknown, and downstream that still launches the
            // system UserInit.exe but skips the splash and the client.
            if (!Enum.TryParse(settingsManager.ShimInitType, true, out ShimInitType shimInitType))
            {
                logManager.WriteError($"unrecognized shiminittype '{settingsManager.ShimInitType}'!!! will just assume userinit, but not run client!!!");
                shimInitType = ShimInitType.Unknown;
            }

            return Kernel.Get<IShimInitManager>().Run(
                shimInitType,
                settingsManager.CustomInitFileNameAndPathCalculated,
                settingsManager.CustomInitArgs,
                settingsManager.RunClientExeFirst,
                settingsManager.DelayBeforeRunningClientExeInMs,
                settingsManager.UsersExcludedFromProfileUnity
                );
        }
    }
}
