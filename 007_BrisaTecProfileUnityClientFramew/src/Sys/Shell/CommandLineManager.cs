/*
 * Runs external programs as hidden child processes and returns their exit code and, when asked,
 * their captured output. Each public overload only sets a Command's flags (LogInput, LogOutput,
 * Async, Priority, working directory) and passes it to RunCommand. RunCommand logs the command
 * through the log manager, calls RunProcess and then logs the result. Several commands are first
 * merged by CommandsToCommand into one cmd.exe /c line, joined by the first command's chain
 * operator. For commands that are not async, RunProcess starts the process with every stream
 * redirected and waits, either with no limit or through WaitForExitOrKill when a timeout is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
    public class CommandLineManager : ICommandLineManager
    {
        private readonly ILogManager _logManager;

        // Grace period given to a process to exit after Kill() has been issued.
        private const int KillFlushTimeoutMs = 5000;

        public CommandLineManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        #region Public Methods

        public virtual int Run(Command command)
        {
            command.LogInput = true;
            command.LogOutput = false;
            // ExitCode is nullable, and GetValueOrDefault turns a missing code into 0, so an exit
            // code of 0 does not prove the process ran to completion.
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        public virtual int RunAndLogOutput(Command command)
        {
            command.LogInput = true;
            command.LogOutput = true;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        public virtual void RunAsync(Command command)
        {
            command.LogInput = true;
            // With Async set, RunProcess does not wait, so no exit code is collected; LogOutput
            // keeps whatever value the caller already put on the Command.
            command.Async = true;
            RunCommand(command);
        }

        public virtual void Run(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                return;
            }

            // The flags set below are applied after merging, so they override the LogInput and
            // LogOutput copied from the first command.
            var command = CommandsToCommand(commands);
            command.LogInput = true;
            command.LogOutput = false;
            RunCommand(command);
        }

        public virtual CommandOutput RunAndLogOutput(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                // Empty or null input gives null rather than an empty CommandOutput, so callers
                // must check for it.
                return null;
            }

            var command = CommandsToCommand(commands);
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

            var command = CommandsToCommand(commands);
            command.LogInput = true;
            command.Async = true;
            
            RunCommand(command);
        }

        public virtual int Run(string fileName, string arguments, ProcessPriorityClass priority = ProcessPriorityClass.Normal)
        {
            var command = new Command(fileName, arguments);
            command.LogInput = true;
            command.LogOutput = true;
            // RunProcess applies Priority only in its LogOutput branch, so this overload turning
            // LogOutput on is what lets a non-Normal priority take effect.
            command.Priority = priority;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        public virtual int RunAndLogOutput(string fileName, string arguments)
        {
            var command = new Command(fileName, arguments);
            command.LogInput = true;
            command.LogOutput = true;

            var output = RunCommand(command);
            return output.ExitCode.GetValueOrDefault();
        }

        public virtual int RunAndLogInput(string fileName, string arguments)
        {
            var command = new Command(fileName, arguments);
            command.LogInput = true;
            command.LogOutput = false;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }
        public virtual int RunAndDontLogInput(string fileName, string arguments)
        {
            var command = new Command(fileName, arguments);
            command.LogInput = false;
            command.LogOutput = true;
            return RunCommand(command).ExitCode.GetValueOrDefault();
        }

        public virtual int Run(string fileName, string arguments, out string standardOutput, out string standardError,
            string workingDirectory = null)
        {
            // The arguments are, in order, Async false, the working directory, no chain operator,
            // LogInput true and LogOutput true; LogOutput must be true here or Output and Error
            // would come back null.
            var command = new Command(fileName, arguments, false, workingDirectory, CommandChainOperator.Unassigned,
                true, true);
            var commandOutput = RunCommand(command);
            standardOutput = commandOutput.Output;
            standardError = commandOutput.Error;
            return commandOutput.ExitCode.GetValueOrDefault();
        }

        public virtual void RunAsync(string fileName, string arguments)
        {
            var command = new Command(fileName, arguments);
            command.Async = true;
            command.LogInput = true;
            RunCommand(command);
        }

        public virtual void RunAsync(string fileName, string arguments, string workingDir)
        {
            var command = new Command(fileName, arguments);
            command.Async = true;
            command.LogInput = true;
            // A null directory becomes "", which RunProcess treats as unset, so the child then
            // starts in this process's current directory.
            command.WorkingDirectory = workingDir ?? "";
            RunCommand(command);
        }

        public string RunAndOutput(object command)
        {
            // The object is turned into text by string concatenation, so its ToString() result is
            // what runs; a null command yields just "/c ".
            var shellCommand = new Command("cmd", "/c " + command);
            shellCommand.LogInput = false;
            shellCommand.LogOutput = true;
            // RunProcess is called directly, skipping RunCommand, so nothing is logged here;
            // LogOutput true only makes RunProcess keep stdout, which is returned.
            return RunProcess(shellCommand).Output;
        }

        #endregion

        #region Internal Methods

        internal static void CommandsToStrings(out string fileName, out string arguments, params Command[] commands)
        {
            var command = CommandsToCommand(commands);
            fileName = command.FileName;
            arguments = command.Arguments;
        }

        /// <summary>
        /// Merges a chain into one cmd.exe call; for example, (a.exe, "-x", ConditionalAnd)
        /// followed by (b.exe, no arguments) gives arguments "/c a.exe -x &amp;&amp; b.exe " with a
        /// trailing space. Null or empty input returns null.
        /// </summary>
        internal static Command CommandsToCommand(params Command[] commands)
        {
            string commandArguments = null;
            if (commands == null || commands.Length == 0)
            {
                return null;
            }

            // Only the first command's operator is read; Unassigned or any value not listed keeps
            // the default "& ".
            string operatorStr = "& ";
            switch (commands[0].Operator)
            {
                case CommandChainOperator.LogicalAnd:
                    operatorStr = "& ";
                    break;
                case CommandChainOperator.ConditionalAnd:
                    operatorStr = "&& ";
                    break;
                case CommandChainOperator.ConditionalOr:
                    operatorStr = "|| ";
                    break;
            }

            var cmdArgsBuilder = new StringBuilder();
            cmdArgsBuilder.Append("/c ");
            for (int index = 0; index < commands.Length; index++)
            {
                Command command = commands[index];
                if (!string.IsNullOrEmpty(command.FileName))
                {
                    cmdArgsBuilder.Append(command.FileName + " ");
                }

                if (!string.IsNullOrEmpty(command.Arguments))
                {
                    cmdArgsBuilder.Append(command.Arguments + " ");
                }

                // The separator goes between commands only, never after the last one.
                if (index + 1 < commands.Length)
                {
                    cmdArgsBuilder.Append(operatorStr);
                }
            }

            string fileName = "cmd.exe";
            commandArguments = cmdArgsBuilder.ToString();

            // Async, working directory and log flags all come from the first command; the operator
            // is kept only when there was really a chain of two or more.
            return new Command(fileName
                             , commandArguments
                             , commands[0].Async
                             , commands[0].WorkingDirectory
                             , commands.Length > 1 ? (CommandChainOperator) commands[0].Operator : CommandChainOperator.Unassigned
                             , commands[0].LogInput
                             , commands[0].LogOutput);
        }

        #endregion

        #region Private Methods

        [Log]
        protected virtual CommandOutput RunCommand(Command command)
        {
            if (command.LogInput)
            {
                // Passes the log manager's debug writer to the command, which writes its own
                // description through it.
                command.Write(_logManager.WriteDebug);
            }

            var commandOutput = RunProcess(command);

            // Async commands never wait, so their output is not logged.
            if (command.LogOutput && !command.Async)
            {
                commandOutput.Write(_logManager.WriteDebug);
            }

            return commandOutput;
        }

        protected virtual CommandOutput RunProcess(Command command)
        {
            // UseShellExecute must be false for stream redirection to work; stdin is also
            // redirected, so the child gets no console input.
            var startInfo = new ProcessStartInfo
            {
                FileName = command.FileName,
                Arguments = command.Arguments,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };

            if (!string.IsNullOrEmpty(command.WorkingDirectory))
            {
                startInfo.WorkingDirectory = command.WorkingDirectory;
            }

            // Only in this branch are stdout and stderr kept. In the other branch they are
            // drained and discarded, so a process that writes heavily to them does not block.
            if (command.LogOutput)
            {
                // The output and error events can fire on thread-pool threads, so each builder has
                // its own lock.
                var localOutputLock = new object();
                var localErrorLock = new object();
                var output = new StringBuilder();
                var error = new StringBuilder();
                int exitCode = 0;
                using (var process = new Process {StartInfo = startInfo})
                {
                    process.OutputDataReceived += (sender, args) =>
                    {
                        lock (localOutputLock)
                        {
                            // When a stream closes, the event fires with null Data, and
                            // AppendLine(null) adds a bare newline, so captured text usually ends
                            // with an extra line break.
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
                    // Priority can only be set after Start, so the process briefly runs at Normal;
                    // any failure is swallowed, and the process then keeps the default priority.
                    if (command.Priority != ProcessPriorityClass.Normal)
                    {
                        try
                        {
                            process.PriorityClass = command.Priority;
                        }
                        catch
                        {
                        }
                    }

                    // The asynchronous reads must begin after Start and before waiting, or a child
                    // that fills its pipe buffer would block.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // For async commands nothing waits, so exitCode stays 0 and the builders hold
                    // only what arrived before the process object is disposed.
                    if (!command.Async)
                    {
                        if (command.TimeoutMs.HasValue)
                        {
                            exitCode = WaitForExitOrKill(process, command);
                        }
                        else
                        {
                            process.WaitForExit();
                            exitCode = process.ExitCode;
                        }
                    }
                }

                // Taking both locks makes sure no handler is still appending while the builders
                // are turned into strings.
                lock (localOutputLock) {
                    lock (localErrorLock) {
                        return new CommandOutput(exitCode, output.ToString(), error.ToString());
                    }
                }
            }
            else
            {
                using (var process = new Process { StartInfo = startInfo })
                {
                    process.Start();
                    // No handlers are attached, so the lines read here are simply discarded.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    if (!command.Async)
                    {
                        if (command.TimeoutMs.HasValue)
                        {
                            int exitCode = WaitForExitOrKill(process, command);
                            return new CommandOutput(exitCode, null, null);
                        }
                        else
                        {
                            process.WaitForExit();
                            return new CommandOutput(process.ExitCode, null, null);
                        }
                    }
                    // Async commands return a null exit code, which the int-returning overloads
                    // turn into 0.
                    return new CommandOutput(null, null, null);
                }
            }
        }

        /// <summary>
        /// Waits for the process to exit within command.TimeoutMs. If the wait expires, the process
        /// is killed and given a short grace period to exit.
        /// </summary>
        private int WaitForExitOrKill(Process process, Command command)
        {
            // The timed overload returns true only if the process exited within TimeoutMs.
            if (process.WaitForExit(command.TimeoutMs.Value))
            {
                // After a timed wait succeeds, the parameterless WaitForExit also waits for the
                // asynchronous output handlers to finish, so the captured text is complete.
                process.WaitForExit();
                return process.ExitCode;
            }

            _logManager.WriteWarning(string.Format("process '{0}' (PID {1}) did not exit within {2} ms, stopping it",
                command.FileName, process.Id, command.TimeoutMs));
            try
            {
                // Kill throws InvalidOperationException if the process has already exited and
                // Win32Exception if it cannot be stopped; both cases are logged and the method
                // carries on.
                process.Kill();
            }
            catch (InvalidOperationException ex)
            {
                // The process exited between the timed wait and Kill().
                _logManager.WriteDebug(string.Format("process '{0}' (PID {1}) already exited before kill: {2}",
                    command.FileName, process.Id, ex.Message));
            }
            catch (Win32Exception ex)
            {
                // AccessDenied or similar; log and continue.
                _logManager.WriteWarning(string.Format("could not stop process '{0}' (PID {1}), continuing: {2}",
                    command.FileName, process.Id, ex.Message));
            }

            // Bounded wait only; returns -1 if the process is still running afterwards.
            if (process.WaitForExit(KillFlushTimeoutMs))
            {
                // This is the exit code of the killed process, not one it chose itself.
                return process.ExitCode;
            }

            _logManager.WriteWarning(string.Format("process '{0}' (PID {1}) still running {2} ms after kill, continuing",
                command.FileName, process.Id, KillFlushTimeoutMs));
            // -1 marks a process that outlived both the timeout and the grace period, so callers
            // see a non-zero code for it.
            return -1;
        }

        #endregion
    }
}
