/*
 * Supplies the tool's settings by reading Settings.Default, expanding environment variables in the
 * log values and giving fixed defaults for storage settings. LogFile combines the name and folder
 * settings, falling back to a generated name under the user's temp folder.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.FlexAppCleanup.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;

namespace BrisaTec.ProfileUnity.Client.FlexAppCleanup
{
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
        /// Null results become empty and whitespace is trimmed, so LogFile can test for emptiness
        /// directly.
        /// </summary>
        public string LogName => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName) ?? "").Trim();

        public string LogPath => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath) ?? "").Trim();

        /// <summary>
        /// An empty setting gives the same relative path as the setting's own default.
        /// </summary>
        public string ProfileUnityRelativePath =>
            string.IsNullOrEmpty(Settings.Default.ProfileUnityRelativePath) ?
            @"Program Files\ProfileUnity" :
            Settings.Default.ProfileUnityRelativePath;
        /// <summary>
        /// Storage settings are constants here and are not read from configuration.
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
                // This is computed on each read, so two reads can give different timestamps.
                var now = DateTime.Now;
                // Runs of non-alphanumeric characters are removed from the domain and user; for
                // example, domain CORP-1 and user a.user become CORP1 and auser in the name.
                var filename = string.IsNullOrEmpty(LogName)
                    ? $"shortcutcleanup_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now.ToString("yyyyMMdd")}_{now.ToString("HHmmss")}.log"
                    : LogName;
                // The check is case-sensitive, so a name app.LOG becomes app.LOG.log.
                if (!filename.EndsWith(".log"))
                {
                    filename = $"{filename}.log";
                }
                // Without a LogPath, logs go to a ProfileUnity folder under the environment's temp
                // directory.
                return System.IO.Path.Combine(
                    string.IsNullOrEmpty(LogPath)
                        ? System.IO.Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity")
                        : LogPath.Trim(), filename);
            }
        }

        public string LogLevel => Settings.Default.LogLevel;

        public string Path => Settings.Default.Path;

        public bool Delete => Settings.Default.Delete;
    }
}
