/*
 * Exposes the application settings to the rest of the program, expanding environment variables in
 * the log name and path. It also derives the full log file path, taking the user and domain from
 * IComputerInfo.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.ServiceManager
{
    internal class SettingsManager : ISettingsManager
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

        public SettingsManager(IComputerInfo computerInfo,
            IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            _computerInfo = computerInfo;
            _environmentVariableTranslator = environmentVariableTranslator;
        }

        #region Interface Implementations

        public string LogName => _environmentVariableTranslator
            .ReplaceWithoutLogging(Properties.Settings.Default.LogName);

        public string LogPath => _environmentVariableTranslator
            .ReplaceWithoutLogging(Properties.Settings.Default.LogPath);

        public string LogLevel => Properties.Settings.Default.LogLevel;

        /// <summary>
        /// An empty expanded LogPath falls back to the ProfileUnity folder under EnvironmentTemp; a
        /// given path is trimmed, but a rooted LogName would replace it in Path.Combine.
        /// </summary>
        public string LogFileNameAndPathCalculated
        {
            get
            {
                // Recomputed on every read, so each call may produce a different timestamped name;
                // for domain "my-dom" and user "a.b" the default is
                // servicemanager_mydom_ab_yyyyMMdd_HHmmss.log.
                var now = DateTime.Now;
                var logName = string.IsNullOrEmpty(LogName)
                    ? $"servicemanager_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now.ToString("yyyyMMdd")}_{now.ToString("HHmmss")}.log"
                    : LogName;

                // The check is case-sensitive, so "run.LOG" becomes "run.LOG.log".
                if (!logName.EndsWith(".log"))
                {
                    logName += ".log";
                }
                //set log path based on the logname
                return Path.Combine(string.IsNullOrEmpty(LogPath)
                    ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity")
                    : LogPath.Trim(), logName);
            }
        }

        public string AllowedServiceShortNames => Properties.Settings.Default.AllowedServiceShortNames;

        public string ServiceShortName => Properties.Settings.Default.ServiceShortName;

        public string Action => Properties.Settings.Default.Action;

        public int ServiceTimeoutInMs => Properties.Settings.Default.ServiceTimeoutInMs;

        #endregion
    }
}
