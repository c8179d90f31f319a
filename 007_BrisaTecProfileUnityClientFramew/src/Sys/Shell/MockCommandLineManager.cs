/*
 * Takes the place of CommandLineManager without starting any process: each string-based method
 * adds "fileName arguments" to a private list and reports success with exit code 0. The Command
 * and Command-array overloads reduce their input to a file name and argument string and pass it to
 * those recording methods. The arrays go through CommandLineManager.CommandsToStrings, so a merged
 * chain is recorded as a single cmd.exe line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
    public class MockCommandLineManager : ICommandLineManager
    {
        /// <summary>
        /// Entries are stored in call order, and duplicates are kept.
        /// </summary>
        private readonly List<String> _commandsRun = new List<string>();
        public int Run(Command command)
        {
            return Run(command.FileName, command.Arguments, ProcessPriorityClass.Normal);
        }

        public int RunAndLogOutput(Command command)
        {
            return RunAndLogOutput(command.FileName, command.Arguments);
        }

        public void RunAsync(Command command)
        {
            RunAsync(command.FileName, command.Arguments, "");
        }

        public void Run(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                return;
            }
            string fileName, arguments;
            // Uses the real merging logic, so a chain such as a.exe followed by b.exe with
            // ConditionalAnd is recorded as "cmd.exe /c a.exe && b.exe ".
            CommandLineManager.CommandsToStrings(out fileName, out arguments, commands);
            Run(fileName, arguments, ProcessPriorityClass.Normal);
        }

        public CommandOutput RunAndLogOutput(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                return null;
            }
            string fileName, arguments;
            CommandLineManager.CommandsToStrings(out fileName, out arguments, commands);
            RunAndLogOutput(fileName, arguments);
            // Always reports exit code 0 with null output, unlike the real class, which fills
            // Output and Error when LogOutput is set.
            return new CommandOutput(0, null, null);
        }

        public virtual void RunAsync(params Command[] commands)
        {
            if (commands == null || commands.Length == 0)
            {
                return;
            }
            string fileName, arguments;
            CommandLineManager.CommandsToStrings(out fileName, out arguments, commands);
            RunAsync(fileName, arguments, "");
        }

        public int Run(string fileNameAndPath, string arguments, ProcessPriorityClass priority = ProcessPriorityClass.Normal)
        {
            _commandsRun.Add(fileNameAndPath + " " + arguments);
            return 0;
        }

        public virtual int RunAndLogOutput(string fileName, string arguments)
        {
            _commandsRun.Add(fileName + " " + arguments);
            return 0;
        }

        public virtual int RunAndLogInput(string fileName, string arguments)
        {
            _commandsRun.Add(fileName + " " + arguments);
            return 0;
        }

        public virtual int RunAndDontLogInput(string fileName, string arguments)
        {
            _commandsRun.Add(fileName + " " + arguments);
            return 0;
        }

        public int Run(string fileName, string arguments, out string standardOutput, out string standardError, string workingDirectory = null)
        {
            _commandsRun.Add(fileName + " " + arguments);
            // The outputs are empty strings rather than null, so callers can use them without null
            // checks.
            standardOutput = "";
            standardError = "";
            return 0;
        }

        public void RunAsync(string fileNameAndPath, string arguments)
        {
            _commandsRun.Add(fileNameAndPath + " " + arguments);
        }

        public void RunAsync(string fileNameAndPath, string arguments, string workingDirectory)
        {
            _commandsRun.Add(fileNameAndPath + " " + arguments);
        }

        public string RunAndOutput(object command)
        {
            // Nothing is recorded or run; the command's own text is echoed back as the output.
            return command.ToString();
        }
    }
}
