/*
 * Describes one external program invocation and its result: Command carries the executable,
 * arguments and run options, and CommandOutput carries the exit code and the captured streams.
 * Both can print themselves line by line through a writer delegate supplied by the caller, passing
 * null as the format arguments.
 */
using System;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
    public class Command
    {
        /// <summary>
        /// Defaults are synchronous, no working directory, no chain operator, and input and output
        /// logged; Priority stays at its zero enum value and TimeoutMs stays null.
        /// </summary>
        public Command()
        {
            Async = false;
            WorkingDirectory = null;
            Operator = CommandChainOperator.Unassigned;
            LogInput = true;
            LogOutput = true;
        }

        public Command(string fileName, string arguments)
        {
            FileName = fileName;
            Arguments = arguments;
            Async = false;
            WorkingDirectory = null;
            Operator = CommandChainOperator.Unassigned;
            LogInput = true;
            LogOutput = true;
        }

        /// <summary>
        /// Sets every option except Priority and TimeoutMs, which keep their defaults.
        /// </summary>
        public Command(string fileName, string arguments, bool async, string workingDirectory, CommandChainOperator op, bool logInput, bool logOutput)
        {
            FileName = fileName;
            Arguments = arguments;
            Async = async;
            WorkingDirectory = workingDirectory;
            Operator = op;
            LogInput = logInput;
            LogOutput = logOutput;
        }
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public bool Async { get; set; }

        public string WorkingDirectory { get; set; }

        public CommandChainOperator Operator { get; set; }

        public bool LogInput { get; set; }

        public bool LogOutput { get; set; }
        
        public System.Diagnostics.ProcessPriorityClass Priority { get; set; }

        /// <summary>
        /// The command will be killed after this amount of time expires (time is specified in milliseconds).
        /// </summary>
        public int? TimeoutMs { get; set; }

        /// <summary>
        /// The executable and arguments are always written. Async, timeout, working directory and
        /// operator appear only when they differ from the defaults, for example "timeout: 5000 ms".
        /// </summary>
        public void Write(Action<string, object[]> writer)
        {
            writer("exe   : " + FileName, null);
            writer("args  : " + Arguments, null);
            if (Async)
            {
                writer("async : " + Async.ToString(), null);
            }

            if (TimeoutMs != null)
            {
                writer("timeout: " + TimeoutMs + " ms", null);
            }

            if (!string.IsNullOrEmpty(WorkingDirectory))
            {
                writer("wd    : " + WorkingDirectory, null);
            }

            if (Operator != CommandChainOperator.Unassigned)
            {
                writer("op    : " + Operator, null);
            }
        }
    }

    public class CommandOutput
    {
        /// <summary>
        /// Values are fixed at construction, because the properties have no setters.
        /// </summary>
        public CommandOutput(int? exitCode, string output, string error)
        {
            ExitCode = exitCode;
            Output = output;
            Error = error;
        }

        /// <summary>
        /// This will be nil if the executable takes longer than the timeout.
        /// </summary>
        public int? ExitCode { get; }
        public string Output { get; }
        public string Error { get; }

        /// <summary>
        /// The exit-code line is skipped when the code is null. Stdout and stderr are always
        /// written, and a null stream shows as an empty value.
        /// </summary>
        public void Write(Action<string, object[]> writer)
        {
            if (ExitCode != null)
            {
                writer("ec    : " + ExitCode, null);
            }
            writer("stdo  : " + Output, null);
            writer("stde  : " + Error, null);
        }
    }
}
