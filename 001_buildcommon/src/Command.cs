/*
 * Describes one external process to launch: its executable, argument string, working directory,
 * whether to wait for it, and what to log. Run hands the whole object to CommandRunner, which
 * returns a CommandOutput. Every constructor points both Log and ErrorLog at the console's
 * standard output writer, so stderr lines also appear on stdout unless ErrorLog is replaced. All
 * properties are settable, so a caller may adjust them between construction and Run.
 */
using System;
using System.IO;

namespace build_common
{
    public class Command
    {
        /// <summary>
        /// Leaves FileName and Arguments null; FileName has to be set before Run, since a process
        /// cannot be started without one.
        /// </summary>
        public Command()
        {
            Async = false;
            WorkingDirectory = null;
            LogInput = true;
            LogOutput = true;
            Log = Console.Out;
            ErrorLog = Console.Out;
        }
        public Command(string fileName, string arguments)
        {
            FileName = fileName;
            Arguments = arguments;
            Async = false;
            WorkingDirectory = null;
            LogInput = true;
            LogOutput = true;
            Log = Console.Out;
            ErrorLog = Console.Out;
        }
        public Command(string fileName, string arguments, string workingDirectory)
        {
            FileName = fileName;
            Arguments = arguments;
            Async = false;
            WorkingDirectory = workingDirectory;
            LogInput = true;
            LogOutput = true;
            Log = Console.Out;
            ErrorLog = Console.Out;
        }

        public Command(string fileName, string arguments, bool async, string workingDirectory, bool logInput,
            bool logOutput)
        {
            FileName = fileName;
            Arguments = arguments;
            Async = async;
            WorkingDirectory = workingDirectory;
            LogInput = logInput;
            LogOutput = logOutput;
            Log = Console.Out;
            ErrorLog = Console.Out;
        }

        public string FileName { get; set; }
        public string Arguments { get; set; }
        /// <summary>
        /// When true, Run starts the process and returns without waiting, so the result carries no
        /// exit code.
        /// </summary>
        public bool Async { get; set; }
        public string WorkingDirectory { get; set; }
        /// <summary>
        /// Controls whether the file name and argument string are echoed to Log before the process
        /// starts.
        /// </summary>
        public bool LogInput { get; set; }
        /// <summary>
        /// When true, stdout and stderr lines are echoed and captured into the result; when false,
        /// the result carries no output text.
        /// </summary>
        public bool LogOutput { get; set; }
        /// <summary>
        /// Setting Log or ErrorLog to null silences that stream, because the runner writes through
        /// null-conditional calls.
        /// </summary>
        public TextWriter Log { get; set; }
        public TextWriter ErrorLog { get; set; }

        /// <summary>
        /// Async and WorkingDirectory are listed only when they differ from their defaults.
        /// </summary>
        public void Write(Action<string, object[]> writer)
        {
            writer($"FileName         : {FileName}", null);
            writer($"Arguments        : {Arguments}", null);
            if (Async)
                writer($"Async            : {Async}", null);
            if (!string.IsNullOrEmpty(WorkingDirectory))
                writer($"WorkingDirectory : {WorkingDirectory}", null);
        }

        public CommandOutput Run()
        {
            return CommandRunner.Run(this);
        }
    }
}
