/*
 * Runs an external executable hidden, without the shell and without loading a user profile, and
 * blocks until it exits. A nonzero exit code becomes a Win32Exception carrying that code. Every
 * failure, including a failure to start, is logged and rethrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using log4net;

namespace BrivoTra.Utility
{
    public static class Command
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Run(string exePath, string commandLine)
        {
            try
            {
                Logger.Debug($"Running command line: {commandLine}. Executable: {exePath}");
                Process process = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.CreateNoWindow = true;
                info.FileName = exePath;
                info.Arguments = commandLine;
                info.LoadUserProfile = false;
                info.UseShellExecute = false;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = info;
                process.Start();

                Logger.Debug($"Process started. Waiting for exit.");
                // Polls in 100 ms waits, refreshing process info while it runs, until WaitForExit
                // reports exit.
                do
                {
                    if (!process.HasExited)
                    {
                        process.Refresh();
                    }
                } while (!process.WaitForExit(100));

                if (process.ExitCode != 0)
                {
                    Logger.Warn($"Detected error in command line result. Throwing Win32Exception.");
                    // Win32Exception maps the exit code to the matching system error message, e.g.
                    // 2 gives "file not found".
                    throw new Win32Exception(process.ExitCode);
                }

                Logger.Debug($"Process started successfully.");
            }
            catch (Exception e)
            {
                Logger.Error($"Failed to run process. Error: {e.Message}");
                throw;
            }
        }
    }
}
