/*
 * Builds a command line from an optional log level and log path, then runs the configure
 * executable through the command line manager, which also logs its output. Each nonempty value is
 * passed twice: once under its ToSet switch and once under its plain switch.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    class ConfigureExe : IConfigureExe
    {
        readonly IAppPaths _appPaths;
        readonly ICommandLineManager _commandLineManager;
        readonly ILogManager _logManager;

        public ConfigureExe(IAppPaths appPaths, ICommandLineManager commandLineManager, ILogManager logManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
        }

        [Log(Args = true)]
        public virtual void Run(string logLevel, string logPath)
        {

            // Null or empty values add no switch. With both empty, the executable runs with no
            // arguments.
            string commandLineArguments = "";
            if (!string.IsNullOrEmpty(logLevel))
            {
                commandLineArguments += " /LogLevelToSet " + QuoteArgument(logLevel);
            }
            if (!string.IsNullOrEmpty(logPath))
            {
                commandLineArguments += " /LogPathToSet " + QuoteArgument(logPath);
            }
            if (!string.IsNullOrEmpty(logLevel))
            {
                commandLineArguments += " /LogLevel " + QuoteArgument(logLevel);
            }
            if (!string.IsNullOrEmpty(logPath))
            {
                commandLineArguments += " /LogPath " + QuoteArgument(logPath);
            }

            // Removes the leading space that each appended switch brings.
            commandLineArguments = commandLineArguments.Trim();

            _commandLineManager.RunAndLogOutput(_appPaths.BrisaTecProfileUnityClientConfigureExe, commandLineArguments);
        }

        /// <summary>
        /// Strips every double quote and doubles any trailing backslashes, so the closing quote is
        /// not escaped under Windows argument parsing; for example, C:\Logs\ becomes "C:\Logs\\".
        /// </summary>
        static string QuoteArgument(string value)
        {
            string cleaned = value.Replace("\"", "");
            int trailingBackslashes = cleaned.Length - cleaned.TrimEnd('\\').Length;
            return "\"" + cleaned + new string('\\', trailingBackslashes) + "\"";
        }
    }
}
