/*
 * Holds one process result: a nullable exit code, which RunProcess leaves null for async runs
 * without captured output, plus the captured standard output and error text.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Shell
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
        /// Writes only the parts present: ec when ExitCode has a value, stdo and stde only when not
        /// null or whitespace.
        /// </summary>
        public void Write(Action<string, object[]> writer)
        {
            if (ExitCode.HasValue)
            {
                writer("ec    : " + ExitCode, null);
            }

            if (!string.IsNullOrWhiteSpace(Output))
            {
                writer("stdo  : " + Output, null);
            }

            if (!string.IsNullOrWhiteSpace(Error))
            {
                writer("stde  : " + Error, null);
            }
        }
    }
}
