using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Misc;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Logoff.Interface;
using BrisaTec.ProfileUnity.Client.Logoff.IoC;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Logoff
{
	internal class Program
	{
		#region MAIN
		internal static int Main(string[] args)
		{
			return new LogoffProgram().Main(args);
		}
		#endregion
	}

	public class LogoffProgram : ProgramBase
	{
		protected override string LastChanceLogName => "logoff.error.log";

		/// <summary>
		/// Command-line values are written into the shared Settings.Default that
		/// ConfigurationManager reads.
		/// </summary>
		protected override void ArgsIntoSettings(string[] args)
		{
            new CommandLineArgsManager().Map(args, Settings.Default);
		}

		protected override void CommonConfigIntoSettings()
		{
			// Config file values update the same Settings.Default instance.
			new ConfigFileManager(null).Update(Settings.Default);
		}

		protected override void KernelStartup()
		{
			Kernel = IoCStartup.Startup();
		}

		protected override void LogHeader(string[] args)
		{
			Kernel.Get<ILogDebuggingInfo>().Log(args, Kernel.Get<IConfigurationManager>());
		}

		/// <summary>
		/// The user's part of the logoff: the client runs in logoff mode (the machine's part is the
		/// client service's), and when that returns the machine shuts down or restarts if asked.
		/// </summary>
		protected override int Run(string[] args)
		{
			var configurationManager = Kernel.Get<IConfigurationManager>();

			Kernel.Get<IClientExeCommand>().Run(logon: false, async: false, machineLevel: false);

			if (configurationManager.Shutdown || configurationManager.Restart)
			{
				Kernel.Get<IShutdownManager>().Run(configurationManager.Restart);
			}

			return 0;
		}
	}
}
