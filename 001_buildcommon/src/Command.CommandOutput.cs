/*
 * Holds the result of one process run: an exit code that is null when the run was not awaited, the
 * captured stdout and stderr text, and a Write method that hands all three to a caller-supplied
 * writer.
 */
using System;

namespace build_common
{
    public class CommandOutput
    {
        public CommandOutput(int? exitCode, string output, string error)
        {
            ExitCode = exitCode;
            Output = output;
            Error = error;
        }

        public int? ExitCode { get; }
        public string Output { get; }
        public string Error { get; }

        /// <summary>
        /// Passes null as the format arguments, so the writer receives each line as a finished
        /// string.
        /// </summary>
        public void Write(Action<string, object[]> writer)
        {
            writer($"exitCode         : {ExitCode}", null);
            writer($"standardOutput   : {Output}", null);
            writer($"standardError    : {Error}", null);
        }
    }
}
