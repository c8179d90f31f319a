/*
 * Runs external processes without a window and with redirected streams, optionally writing the
 * command line and the captured exit code, output and error to the debug log. Each public Run
 * variant sets a Command's logging and async flags and passes it to RunCommand, which logs the
 * input, calls RunProcess and logs the output only for synchronous runs. Several Commands given
 * together are first merged by CommandsToCommand into a single cmd.exe /c line. Exit codes come
 * back as 0 whenever none was recorded, as for async runs.
 */
using System.Diagnostics;
using System.Text;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Shell
{
    public class CommandLineManager : ICommandLineManager
    {
        /// <summary>
        /// Receives the command and output lines through its WriteDebug.
        /// </summary>
        private readonly ILogManager _logManager;

        public CommandLineManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// Works on the caller's Command, so its LogInput and LogOutput stay changed afterwards; an
        /// Async command returns 0 because no exit code is read.
        /// </summary>
        public virtual int Run(Command command)
        {
            command.LogInput = true;
            // Output is not captured, so RunProcess takes the path that discards redirected output.
            command.LogOutput = false;
            return RunCommand(command).ExitCode.GetValueOrDefault(); 
        }

        public virtual int RunAndLogOutput(Command command)
        {
            command.LogInput = true;
            command.LogOutput = true;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        /// <summary>
        /// LogOutput is left as the caller set it: when true the streams are still captured, but
        /// RunProcess does not wait and RunCommand skips output logging.
        /// </summary>
        public virtual void RunAsync(Command command)
        {
            command.LogInput = true;
            command.Async = true;
            RunCommand(command);
        }

        /// <summary>
        /// The merged command inherits Async from the first command, so this call may return before
        /// the chain finishes.
        /// </summary>
        public virtual void Run(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                return;
            }

            Command command = CommandsToCommand(commands);
            command.LogInput = true;
            command.LogOutput = false;
            RunCommand(command);
        }

        /// <summary>
        /// Returns null for no commands; otherwise the whole CommandOutput of the merged cmd.exe
        /// run.
        /// </summary>
        public virtual CommandOutput RunAndLogOutput(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                return null;
            }

            Command command = CommandsToCommand(commands);
            command.LogInput = true;
            command.LogOutput = true;
            return RunCommand(command);
        }

        public virtual void RunAsync(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                return;
            }

            Command command = CommandsToCommand(commands);
            command.LogInput = true;
            command.Async = true;
            RunCommand(command);
        }

        /// <summary>
        /// Uses the same flags as RunAndLogOutput(string, string): output is captured and logged.
        /// </summary>
        public virtual int Run(string fileName, string arguments)
        {
            Command command = new Command(fileName, arguments);
            command.LogInput = true;
            command.LogOutput = true;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        public virtual int RunAndLogOutput(string fileName, string arguments)
        {
            Command command = new Command(fileName, arguments);
            command.LogInput = true;
            command.LogOutput = true;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        /// <summary>
        /// Hides the command line from the log, while the exit code and output are still logged.
        /// </summary>
        public virtual int RunAndDontLogInput(string fileName, string arguments)
        {
            Command command = new Command(fileName, arguments);
            command.LogInput = false;
            command.LogOutput = true;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        /// <summary>
        /// Synchronous with both logs on, so result always holds captured text for the out
        /// parameters; a null workingDirectory keeps the process default.
        /// </summary>
        public virtual int Run(string fileName, string arguments, out string standardOutput, out string standardError, string workingDirectory = null)
        {
            CommandOutput result = RunCommand(new Command(fileName, arguments, false, workingDirectory, CommandChainOperator.Unassigned, true, true));
            standardOutput = result.Output;
            standardError = result.Error;
            return result.ExitCode.GetValueOrDefault();
        }

        public virtual void RunAsync(string fileName, string arguments)
        {
            Command command = new Command(fileName, arguments);
            command.Async = true;
            command.LogInput = true;
            RunCommand(command);
        }

        public virtual void RunAsync(string fileName, string arguments, string workingDir)
        {
            Command command = new Command(fileName, arguments);
            command.Async = true;
            command.LogInput = true;
            // Null becomes empty, which RunProcess treats the same as no working directory.
            command.WorkingDirectory = workingDir ?? "";
            RunCommand(command);
        }

        public string RunAndOutput(object command)
        {
            // Runs through cmd /c with logging off; output is captured but not logged.
            Command proccessCommand = new Command("cmd", "/c " + command);
            // command is joined by string concatenation, so any object works through its ToString
            // and null yields just "/c ".
            proccessCommand.LogInput = false;
            proccessCommand.LogOutput = true;
            return RunProcess(proccessCommand).Output;
        }

        /// <summary>
        /// Requires at least one command: for a null or empty array CommandsToCommand returns null
        /// and reading FileName throws NullReferenceException.
        /// </summary>
        internal static void CommandsToStrings(out string fileName, out string arguments, params Command[] commands)
        {
            Command command = CommandsToCommand(commands);
            fileName = command.FileName;
            arguments = command.Arguments;
        }

        /// <summary>
        /// Joins commands into one cmd.exe /c line separated by the first command's operator;
        /// Async, working directory and log flags also come from the first command. Example:
        /// ("echo", "a", ConditionalAnd) then ("dir", null) gives arguments "/c echo a &amp;&amp;
        /// dir ", with a trailing space from the last append.
        /// </summary>
        internal static Command CommandsToCommand(params Command[] commands)
        {
            string arguments = null;

            if (commands == null || commands.Length == 0)
            {
                return null;
            }

            // An Unassigned first operator falls through to the default "& ", which cmd runs
            // regardless of the previous command's result.
            string operatorSeperator = "& ";

            switch(commands[0].Operator)
            {
                case CommandChainOperator.LogicalAnd:
                    operatorSeperator = "& ";
                    break;
                case CommandChainOperator.ConditionalAnd:
                    operatorSeperator = "&& ";
                    break;
                case CommandChainOperator.ConditionalOr:
                    operatorSeperator = "|| ";
                    break;
            }

            StringBuilder argumentsBuilder = new StringBuilder();
            argumentsBuilder.Append("/c ");

            for (int i = 0; i < commands.Length; i++)
            {
                Command subCommand = commands[i];

                if (!string.IsNullOrEmpty(subCommand.FileName))
                {
                    argumentsBuilder.Append(subCommand.FileName + " ");
                }

                if (!string.IsNullOrEmpty(subCommand.Arguments))
                {
                    argumentsBuilder.Append(subCommand.Arguments + " ");
                }

                if (i + 1 < commands.Length)
                {
                    argumentsBuilder.Append(operatorSeperator);
                }
            }

            const string fileName = "cmd.exe";
            arguments = argumentsBuilder.ToString();
            // A single command reports Unassigned, so Command.Write prints no operator line for
            // it.
            CommandChainOperator op = commands.Length > 1 ? commands[0].Operator : CommandChainOperator.Unassigned;

            return new Command(fileName, arguments, commands[0].Async, commands[0].WorkingDirectory, op, commands[0].LogInput, commands[0].LogOutput);
        }

        /// <summary>
        /// Input is logged before the process starts; output is logged only after a synchronous
        /// run, because an async run returns before any result exists.
        /// </summary>
        protected virtual CommandOutput RunCommand(Command command)
        {
            if (command.LogInput)
            {
                command.Write(_logManager.WriteDebug);
            }

            CommandOutput output = RunProcess(command);

            if (command.LogOutput && !command.Async)
            {
                output.Write(_logManager.WriteDebug);
            }

            return output;
        }

        /// <summary>
        /// Builds a windowless start with all three standard streams redirected, which needs
        /// UseShellExecute false; WorkingDirectory is set only when non-empty.
        /// </summary>
        protected virtual CommandOutput RunProcess(Command command)
        {
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = command.FileName,
                Arguments = command.Arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };

            if (!string.IsNullOrEmpty(command.WorkingDirectory))
            {
                info.WorkingDirectory = command.WorkingDirectory;
            }

            // Output is captured only when it will be logged; otherwise synchronous runs read and
            // discard the redirected streams.
            if (command.LogOutput)
            {
                // Output and error events arrive on separate threads, so each buffer has its own
                // lock, also taken when reading the final text.
                object localOutputLock = new object();
                object localErrorLock = new object();
                StringBuilder output = new StringBuilder();
                StringBuilder error = new StringBuilder();
                int exitCode = 0;

                using (Process process = new Process { StartInfo = info })
                {
                    process.OutputDataReceived += (sender, args) =>
                    {
                        lock (localOutputLock)
                        {
                            // At end of stream Data is null and AppendLine adds an empty line, so
                            // captured text ends with an extra line break.
                            output.AppendLine(args.Data);
                        }
                    };

                    process.ErrorDataReceived += (sender, args) =>
                    {
                        lock (localErrorLock)
                        {
                            error.AppendLine(args.Data);
                        }
                    };

                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // Async runs skip the wait: exitCode stays 0 and the Process is disposed right
                    // after starting, without waiting for exit.
                    if (!command.Async)
                    {
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                }

                string outputString;
                string errorString;

                lock (localOutputLock)
                {
                    outputString = output.ToString();
                }

                lock (localErrorLock)
                {
                    errorString = error.ToString();
                }

                return new CommandOutput(exitCode, outputString, errorString);
            }
            else
            {
                using (Process process = new Process { StartInfo = info })
                {
                    process.Start();

                    if (!command.Async)
                    {
                        // Both streams are drained so a process that fills its pipe buffer can exit.
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();
                        process.WaitForExit();

                        return new CommandOutput(process.ExitCode, null, null);
                    }
                    else
                    {
                        // No exit code for async runs, which callers see as 0 through
                        // GetValueOrDefault.
                        return new CommandOutput(null, null, null);
                    }
                }
            }
        }
    }
}
