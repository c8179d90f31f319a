namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
	/// <remarks>
	/// With this example:
	/// OpenProcessManually(out standardOutput, out standardError, out timedOut, out exitCode, p);
	/// 
	/// Sample output: SUCCESS: The process with PID 121288 has been terminated.
	/// </remarks>
	internal struct TaskKillOutcome
	{
		/// <summary>
		/// Records how the taskkill run ended: whether it timed out, its exit code and both output
		/// streams.
		/// </summary>
		internal bool TimedOut;
		internal int ExitCode;
		internal string StandardOutput;
		internal string StandardError;
	}
}
