using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
	/// <summary>
	/// Runs external programs. Most overloads return the exit code.
	/// </summary>
	public interface ICommandLineManager
    {
		/// <param name="fileNameAndPath"></param>
		/// <param name="arguments">
		/// %1 INTO arugments
		/// </param>
		/// <returns></returns>
		int Run(string fileNameAndPath, string arguments, ProcessPriorityClass priority = ProcessPriorityClass.Normal);

		int RunAndLogOutput(string fileName, string arguments);

		/// <summary>
		/// The Log, DontLog and LogInput names say which part of each run is written to the log.
		/// </summary>
		int RunAndDontLogInput(string fileName, string arguments);

		int RunAndLogInput(string fileName, string arguments);

        /// <summary>
        /// Returns both output streams. A null working directory leaves the choice of directory to
        /// the call.
        /// </summary>
        int Run(string fileName, string arguments, out string standardOutput, out string standardError, string workingDirectory = null);

	   /// <summary>
	   /// The async overloads return nothing, so no exit code or output is available from them.
	   /// </summary>
	   void RunAsync(string fileNameAndPath, string arguments);
		void RunAsync(string fileNameAndPath, string arguments, string workingDir);

		/// <summary>
		/// Takes an object rather than a Command and returns the output as a string.
		/// </summary>
		string RunAndOutput(object command);

		/// <returns>The exit code</returns>
		int Run(Command command);

		int RunAndLogOutput(Command command);

		void RunAsync(Command command);

		/// <summary>
		/// Runs the commands chained by && 
		/// </summary>
		/// <param name="commands"></param>
		void Run(params Command[] commands);

		/// <summary>
		/// Using the logical and locical operators between commands.
		/// </summary>
		/// <param name="commands"></param>
		/// <returns>Both normal output and the error output.</returns>
		CommandOutput RunAndLogOutput(params Command[] commands);

		/// <summary>
		/// Starts the chained commands without returning their result.
		/// </summary>
		void RunAsync(params Command[] commands);
	}
}
