/*
 * Provides helpers that send MSI progress and action-start messages through MsiSession, run
 * msiexec and wait for it to exit, and log without failing on a null session. ResetProgressBar
 * sets the tick total, and later IncrementProgressBar calls add ticks against that total.
 */
using System.Diagnostics;
using Microsoft.Deployment.WindowsInstaller;

namespace BrisaTec.ProfileUnity.Client.CustomAction
{
    internal static class Utility
    {
        /// <summary>
        /// In an action-start record, field 1 is the action name, field 2 is the description shown
        /// as status text, and field 3 is the template for action data.
        /// </summary>
        internal static void StatusMessage(MsiSession session, string status)
        {
            Record record = session.CreateRecord(3);
            session.RecordSetString(record, 1, "callAddProgressInfo");
            session.RecordSetString(record, 2, status);
            session.RecordSetString(record, 3, "Incrementing tick [1] of [2]");
            session.MsiProcessMessage((uint)MsiSession.InstallMessage.ACTIONSTART, record);
        }

        /// <summary>
        /// A progress record with field 1 = 2 increments the bar by field 2 ticks. The value reads
        /// as a percentage only after a reset to 100.
        /// </summary>
        internal static uint IncrementProgressBar(MsiSession session,
                                                  int progressPercentage)
        {
            Record record = session.CreateRecord(3);
            session.RecordSetInteger(record, 1, 2);
            session.RecordSetInteger(record, 2, progressPercentage);
            session.RecordSetInteger(record, 3, 0);
            return session.MsiProcessMessage((uint)MsiSession.InstallMessage.PROGRESS, record);
        }

        /// <summary>
        /// Field 1 = 0 resets the bar with field 2 as the total ticks. Field 3 = 0 makes the bar
        /// run forward.
        /// </summary>
        internal static uint ResetProgressBar(MsiSession session,
                                              int totalStatements)
        {
            Record record = session.CreateRecord(3);
            session.RecordSetInteger(record, 1, 0);
            session.RecordSetInteger(record, 2, totalStatements);
            session.RecordSetInteger(record, 3, 0);
            return session.MsiProcessMessage((uint)MsiSession.InstallMessage.PROGRESS, record);
        }

        /// <summary>
        /// Blocks until msiexec exits and returns its exit code.
        /// </summary>
        internal static int RunMsi(string tempDirectory, string arguments)
        {
            int exitCode = 0;
            using (Process msiProcess = new Process())
            {
                msiProcess.StartInfo.FileName = "msiexec.exe";
                msiProcess.StartInfo.WorkingDirectory = tempDirectory;
                msiProcess.StartInfo.Arguments = arguments;
                msiProcess.StartInfo.CreateNoWindow = true;
                msiProcess.StartInfo.Verb = "runas";
                msiProcess.Start();
                // Wait for msiexec to finish so that ExitCode can be read.
                msiProcess.WaitForExit();
                exitCode = msiProcess.ExitCode;
                msiProcess.Close();
            }
            return exitCode;
        }


        /// <summary>
        /// A null session is ignored without any output. Otherwise MsiSession.Log adds a level
        /// prefix to the message.
        /// </summary>
        internal static void Log(MsiSession session, string message, MsiSession.InstallMessage messageType)
        {
            if(session == null)
                {
                return;
                }

            session.Log(message, messageType);

        }
    }
}
