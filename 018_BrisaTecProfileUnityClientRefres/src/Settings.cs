using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Refresh.Properties;

namespace BrisaTec.ProfileUnity.Client.Refresh
{
    /// <summary>
    /// The refresh program's settings: only where and how it logs.
    /// </summary>
    internal interface ISettingsManager
    {
        string LogFile { get; }
        string LogLevel { get; }
    }

    internal class SettingsManager : ISettingsManager
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

        public SettingsManager(IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            _computerInfo = computerInfo;
            _environmentVariableTranslator = environmentVariableTranslator;
        }

        /// <summary>
        /// Variables are expanded before trimming, and a null result reads as empty.
        /// </summary>
        public string LogName => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName) ?? "").Trim();

        public string LogPath => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath) ?? "").Trim();

        /// <summary>
        /// refresh_&lt;domain&gt;_&lt;user&gt;_&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;.log in %temp%\ProfileUnity unless
        /// LogName and LogPath say otherwise.
        /// </summary>
        public string LogFile
        {
            get
            {
                // Reading the clock once keeps the date and time parts from the same instant; each
                // get builds a new name.
                var now = DateTime.Now;
                // Non-alphanumerics are stripped, so domain "my-dom" and user "a.b" give
                // refresh_mydom_ab_<date>_<time>.log.
                var name =
                    string.IsNullOrEmpty(LogName)
                        ? $"refresh_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now:yyyyMMdd}_{now:HHmmss}.log"
                        : LogName;
                // The check is case-sensitive, so a LogName ending ".LOG" still gets ".log"
                // appended.
                if (!name.EndsWith(".log"))
                    name += ".log";

                var logPath = string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath;
                return Path.Combine(logPath, name);
            }
        }

        /// <summary>
        /// Unlike LogName and LogPath, this is neither expanded nor trimmed, and IoCStartup
        /// compares it exactly.
        /// </summary>
        public string LogLevel => Settings.Default.LogLevel;
    }
}
