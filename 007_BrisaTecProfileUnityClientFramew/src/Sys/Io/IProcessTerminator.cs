/*
 * Declares ending and waiting on processes, by Process object or by id; TryTaskKill can include
 * the process tree and log to an optional manager.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
	internal interface IProcessTerminator
	{
		bool HasExited(Process process);

		void Kill(Process process);

		bool WaitForExit(Process process, int timeoutMs);

		/// <remarks>
		/// https://ss64.com/nt/taskkill.html
		/// </remarks>	
		bool TryTaskKill(int processId, bool includeTree, ILogManager optionalLogManager);

		bool WaitForExitByPid(int processId, int timeoutMs);

		bool IsAliveByPid(int processId);
	}
}
