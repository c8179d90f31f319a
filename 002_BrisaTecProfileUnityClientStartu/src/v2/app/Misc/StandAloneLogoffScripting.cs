/*
 * Sets up a local Group Policy logoff script that runs the client's logoff executable, then forces
 * a policy refresh. Install acts only when the InstallStandaloneLogOffScript setting prints as
 * "1". It replaces the user scripts.ini with a single Logoff entry, creates the scripts folder if
 * needed, overwrites gpt.ini with fixed content and runs gpupdate with a bounded wait. Any
 * exception in those steps is logged as a warning and not rethrown, so a failure part way can
 * leave some files already written. Uninstall does nothing.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using System;
using System.IO;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{

    internal class StandAloneLogoffScripting : IStandAloneLogoffScripting
    {

        /// <summary>
        /// gpupdate is told to wait up to 30 seconds. The process timeout of 35000 ms gives it five
        /// more seconds to exit before the command is given up.
        /// </summary>
        private const int GpupdateWaitSeconds = 30;
        private const int GpupdateTimeoutMs = 35000;

        private readonly ILogManager _logManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly ICommandLineManager _commandLineManager;

        public StandAloneLogoffScripting(ILogManager logManager, IConfigurationManager configurationManager, ICommandLineManager commandLineManager)
        {
            _configurationManager = configurationManager;
            _logManager = logManager;
            _commandLineManager = commandLineManager;
        }

        #region IStandAloneScripting members
        [Log]
        public virtual void Install()
        {
            // The test is on the setting's text, so any value whose ToString() is not exactly "1"
            // skips the install.
            if (_configurationManager.InstallStandaloneLogOffScript.ToString() != "1")
            {
                _logManager.WriteDebug("InstallStandaloneLogOffScript is 0 or not set to 1, skipping");
                return;
            }
            try
            {
                var textToWrite = new StringBuilder();
                textToWrite.AppendLine("[Logoff]");
                // The logoff executable path is fixed text and does not follow the configured
                // destination path.
                textToWrite.AppendLine(@"0CmdLine=C:\Program Files\ProfileUnity\Client.NET\BrisaTec.ProfileUnity.Client.Logoff.exe");
                textToWrite.AppendLine("0Parameters=");
                var newText = textToWrite.ToString();
                var scriptsINIPath = @"C:\Windows\System32\GroupPolicy\User\Scripts\scripts.ini";

                //Check to see if the file exists and delete it so that all stale entries are deleted.
                if (File.Exists(scriptsINIPath))
                {
                    _logManager.WriteDebug("GroupPolicyLogOff: scripts.ini file exists. Deleting");
                    File.Delete(scriptsINIPath);
                }

                var userScriptsDirectory = $@"C:\Windows\System32\GroupPolicy\User\Scripts";

                // The folder has to exist before WriteAllText, which does not create missing
                // directories.
                if (!Directory.Exists(userScriptsDirectory))
                {
                    _logManager.WriteDebug("GroupPolicyLogOff: Scripts folder created");
                    Directory.CreateDirectory(userScriptsDirectory);
                }

                _logManager.WriteDebug($"GroupPolicyLogOff: Scripts file written at path {scriptsINIPath}");
                File.WriteAllText(scriptsINIPath, newText);

                var gptTextToWrite = new StringBuilder();
                gptTextToWrite.AppendLine("[General]");
                // The extension list and the Version value are written as fixed strings.
                gptTextToWrite.AppendLine("gPCUserExtensionNames=[{35378EAC-683F-11D2-A89A-00C04FBBCFA2}{D02B1F73-3407-48AE-BA88-E8213C6761F1}][{42B5FAAE-6536-11D2-AE5A-0000F87571E3}{40B66650-4972-11D1-A7CA-0000F87571E3}]");
                gptTextToWrite.AppendLine("Version=300000");
                var newGptText = gptTextToWrite.ToString();
                // The whole of gpt.ini is replaced, so any earlier content in it is lost.
                File.WriteAllText(@"C:\Windows\System32\GroupPolicy\gpt.ini", newGptText);
                _logManager.WriteDebug("GroupPolicyLogOff: GPT file written at path: \"C:\\Windows\\System32\\GroupPolicy\\");

                var gpUpdateCommand = Path.Combine(Environment.SystemDirectory, "gpupdate.exe");
                // The full path is built from the system directory, so gpupdate.exe is run from
                // there rather than found through PATH.
                _commandLineManager.RunAndLogOutput(new Command(gpUpdateCommand, $"/force /wait:{GpupdateWaitSeconds}") { TimeoutMs = GpupdateTimeoutMs });
                _logManager.WriteDebug("GroupPolicyLogOff: GroupPolicy successfully written.");
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"Exception running Group Policy: '{ex.GetType().Name}' '{ex.Message}'");
            }
        }
        /// <summary>
        /// Nothing is undone here: scripts.ini and gpt.ini stay as Install wrote them.
        /// </summary>
        [Log]
        public virtual void Uninstall()
        {
            //Do Nothing...
        }
        #endregion
    }

}
