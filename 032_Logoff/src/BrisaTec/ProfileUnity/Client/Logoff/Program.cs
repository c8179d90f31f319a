using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Misc;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Logoff.IoC;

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
	}
}
