/*
 * Describes one process launch: executable, arguments, working directory, async flag, chaining
 * operator and whether input and output get logged. CommandLineManager reads these settings, and
 * CommandsToCommand joins several of them into one cmd.exe call using the first one's operator.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Shell
{
    public class Command
    {
        /// <summary>
        /// Leaves FileName and Arguments null; the other defaults match the other constructors:
        /// synchronous, no working directory, unassigned operator, both logs on.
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

        /// <summary>
        /// Sends one line per setting to writer with a null argument array; exe and args always
        /// appear, while the async, working directory and operator lines appear only when set.
        /// </summary>
        public void Write(Action<string, object[]> writer)
        {
            writer("exe   : " + FileName, null);
            writer("args  : " + Arguments, null);

            if (Async)
            {
                writer("async : " + Async, null);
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
}
