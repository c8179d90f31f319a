/*
 * Exposes the tool's settings, read from Properties.Settings.Default on every property access,
 * plus the configured file list and a computed log file path. Empty ProfileUnityRelativePath and
 * LogLevel fall back to fixed defaults, while LogLevelToSet, LogPathToSet and the user-type
 * selector pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Configure.CustomAppConfig;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.Configure
{
    internal class SettingsManager : ISettingsManager, IAppPathSettings
    {
        private readonly IComputerInfo _computerInfo;

        public SettingsManager(IComputerInfo computerInfo)
        {
            _computerInfo = computerInfo;
        }

        public string ProfileUnityRelativePath
        {
            get
            {
                return string.IsNullOrEmpty(Properties.Settings.Default.ProfileUnityRelativePath)
                    ? "Program Files\\ProfileUnity"
                    : Properties.Settings.Default.ProfileUnityRelativePath;
            }
        }

        public string LogLevelToSet
        {
            get
            {
                return Properties.Settings.Default.LogLevelToSet;
            }
        }

        public string LogPathToSet
        {
            get
            {
                return Properties.Settings.Default.LogPathToSet;
            }
        }

        public string SetLogPathForUserType
        {
            get
            {
                return Properties.Settings.Default.SetLogPathForUserType;
            }
        }

        public string LogLevel
        {
            // try to do this so we don't have to deal with an empty-string in the _default.config
            get
            {
                return string.IsNullOrEmpty(Properties.Settings.Default.LogLevel)
                    ? "Fatal"
                    : Properties.Settings.Default.LogLevel;
            }
        }

        public string LogName
        {
            get
            {
                return Properties.Settings.Default.LogName;
            }
        }

        public string LogPath
        {
            get
            {
                return Properties.Settings.Default.LogPath;
            }
        }

        /// <summary>
        /// Reads the configuration section anew on each access and casts each entry to ConfigFile.
        /// </summary>
        public IEnumerable<ConfigFile> ConfigFiles
        {
            get
            {
                var configFilesConfigurationSection = ConfigFilesConfigurationSection.GetConfig();
                return configFilesConfigurationSection.ConfigFiles.Cast<ConfigFile>();
            }
        }

        public string LogFileNameAndPathCalculated
        {
            get
            {
                var now = DateTime.Now;
                // Without a LogName, the name is built from the user domain and machine name
                // followed by date and time stamps, with runs of non-alphanumeric characters
                // removed. For example, domain "CORP-1" and machine "PC_01" give a name starting
                // configure_CORP1_PC01_.
                var logName = string.IsNullOrEmpty(LogName)
                    ? $"configure_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentMachineName, "[^A-Za-z0-9]+", "")}_{now.ToString("yyyyMMdd")}_{now.ToString("HHmmss")}.log"
                    : LogName;

                // The suffix check is case-sensitive, so a LogName of "run.LOG" becomes
                // "run.LOG.log", and "run" becomes "run.log".
                if (!logName.EndsWith(".log"))
                {
                    logName += ".log";
                }
                // An empty LogPath uses a ProfileUnity folder under the temp directory; otherwise
                // the trimmed LogPath is used. Environment variables such as %temp% in the
                // combined path are then expanded.
                var extendedPath = Environment.ExpandEnvironmentVariables(Path.Combine(
                    string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim(),
                    logName));

                return extendedPath;
            }
        }
    }
}
