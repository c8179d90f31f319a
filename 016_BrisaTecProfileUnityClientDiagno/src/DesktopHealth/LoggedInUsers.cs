/*
 * Reports the sessions on this machine by running "query user" through the command-line manager.
 * It adds the exit result, any error text and the output without its header line as one passed
 * task item.
 */
using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DesktopHealth
{
    public class LoggedInUsers : Task, ITask
    {
        private readonly ICommandLineManager _cmdManager;

        public LoggedInUsers(
            ICommandLineManager cmdManager) : base(Category.DesktopHealth)
        {
            _cmdManager = cmdManager;
        }

        #region ITask Impl

        public TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name,
                () => TaskResultBuilder("Logged In Users", "Logged In Users", GetLoggedInUsers)
                );

            
        }

        #endregion

        #region Private Methods

        private void GetLoggedInUsers(TaskResult taskResult)
        {

            try
            {
                var exe = "cmd.exe";
                var arguments = "/c query user";

                // string.Format with no placeholders returns the arguments text unchanged.
                var result = _cmdManager.Run(exe, string.Format(arguments), out var standardOutput, out var standardError);
                if (!string.IsNullOrEmpty(standardOutput))
                {
                    // Splitting on '\r' and '\n' with a count of 2 separates the header line from
                    // the rest, and Skip(1) keeps only the rest, which still begins with '\n'.
                    // Output with no line break leaves null, so no rows are shown.
                    standardOutput = standardOutput.Split(Environment.NewLine.ToCharArray(), 2)
                        .Skip(1)
                        .FirstOrDefault();
                }

                taskResult.Results.Add(new TaskItem { Name = "Logged In Users", Passed = true, Value = $"Logged In Users result={result}{(string.IsNullOrEmpty(standardError) ? "" : ("\r\nError:\r\n" + standardError))}{(string.IsNullOrEmpty(standardOutput) ? "" : ("\r\n" + standardOutput))}"});
            }
            catch
            {
                // Any exception still adds one passed item, so the group always reports a Logged
                // In Users entry.
                taskResult.Results.Add(new TaskItem { Name = "Logged In Users", Passed = true, Value = "Logged In Users Report Failed."});
            }

        }
        #endregion
    }
}
