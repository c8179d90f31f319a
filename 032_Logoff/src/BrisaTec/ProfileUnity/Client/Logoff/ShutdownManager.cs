/*
 * Shuts down or restarts the machine at once by running the system's shutdown.exe through the
 * command-line manager, which also logs the tool's output.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Logoff.Interface;

namespace BrisaTec.ProfileUnity.Client.Logoff
{
	internal class ShutdownManager : IShutdownManager
	{
		private readonly IComputerInfo _computerInfo;
		private readonly ILogManager _logManager;
		private readonly ICommandLineManager _commandLineManager;

		public ShutdownManager(
			IComputerInfo computerInfo,
			ILogManager logManager,
			ICommandLineManager commandLineManager)
		{
			_computerInfo = computerInfo;
			_logManager = logManager;
			_commandLineManager = commandLineManager;
		}

        ///<inheritdoc />
		[Log]
		public virtual void Run(bool restart)
		{
			//
			// Run shutdown
			//
			string fileName = Path.Combine(_computerInfo.EnvironmentSystemDirectory, "shutdown.exe");
			// -r restarts and -s shuts down, and -t 0 removes the countdown delay.
			string arguments = restart
				? "-r -t 0"
				: "-s -t 0";
            // The full system-directory path means shutdown.exe is not looked up through PATH.
            _commandLineManager.RunAndLogOutput(fileName, arguments);
		}
	}
}
