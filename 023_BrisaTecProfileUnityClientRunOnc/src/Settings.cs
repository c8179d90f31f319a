/*
 * Supplies the program's settings: the log location and level, the argument file and the elevation
 * flag, all read from the stored settings. It also gives fixed cloud storage values for the shared
 * credential interfaces.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.RunOnce.Properties;

namespace BrisaTec.ProfileUnity.Client.RunOnce
{
    internal interface ISettingsManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        string LogFile { get; }
        string LogLevel { get; }
        string ArgFile { get; }
        bool Elevate { get; }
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
        /// Environment variables are expanded, and a null result becomes an empty string before
        /// trimming.
        /// </summary>
        public string LogName => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName) ?? "").Trim();

        public string LogPath => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath) ?? "").Trim();

        public string ProfileUnityRelativePath
        {
            get
            {
                var configPath = Settings.Default.ProfileUnityRelativePath;
                // An empty or null value falls back to the default install path.
                return !String.IsNullOrEmpty(configPath)
                    ? configPath
                    : "Program Files\\ProfileUnity";
            }
        }

        /// <summary>
        /// Fixed values; no stored setting overrides them.
        /// </summary>
        public string AzureEndpointSuffix => null;
        public string AzureEndpointProtocol => null;
        public int AzureMaximumConcurrency => 16;
        public int AzureInitialTransferSizeMb => 1;
        public int AzureMaximumTransferSizeMb => 1;
        public string S3ServiceUrl => null;
        public string S3ReadWriteTimeoutMs => null;
        public string S3TimeoutMs => null;

        public string LogFile
        {
            get
            {
                var now = DateTime.Now;
                // With no log name, domain CORP-1 and user user.one give
                // runonce_CORP1_userone_<yyyyMMdd>_<HHmmss>.log, because runs of non-alphanumeric
                // characters are stripped. DateTime.Now is read on every access, so the name can
                // change between calls.
                var name =
                    string.IsNullOrEmpty(LogName)
                        ? $"runonce_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now:yyyyMMdd}_{now:HHmmss}.log"
                        : LogName;
                // The check is case-sensitive, so a name ending in .LOG still gets .log appended.
                if (!name.EndsWith(".log"))
                    name += ".log";

                string logPath;
                // An empty log path falls back to a ProfileUnity folder under the temp directory.
                logPath = string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim();
                return Path.Combine(logPath, name);
            }
        }

        /// <summary>
        /// These are read straight from the stored settings, without expansion or trimming.
        /// </summary>
        public string LogLevel => Settings.Default.LogLevel;
        public string ArgFile => Settings.Default.ArgFile;
        public bool Elevate => Settings.Default.Elevate;
    }
}
