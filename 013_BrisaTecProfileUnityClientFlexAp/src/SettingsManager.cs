/*
 * Presents the application's stored settings as typed properties behind several interfaces,
 * covering command switches, package inputs, logging and cloud storage tuning. Most properties
 * simply return the matching Settings.Default value on each read. The log path and log name also
 * have environment-variable references expanded, and LogFileNameAndPathCalculated combines them
 * with the user, domain, current time and temp folder to build a full log file path. Azure and S3
 * values are fixed in code and not read from Settings.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.FlexApp.Properties;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    /// <summary>
    /// SettingsManager encapsulates/abstracts all config settings used in FlexApp
    /// </summary>
    internal class SettingsManager : ISettingsManager, IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        readonly IComputerInfo _computerInfo;
        readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

        public SettingsManager(IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            _computerInfo = computerInfo;
            _environmentVariableTranslator = environmentVariableTranslator;
        }

        // Simply pass thru from Settings class

        public bool Help => Settings.Default.Help;

        public bool List => Settings.Default.List;

        public bool Install => Settings.Default.Install;

        public bool DaveJitCutInstall => Settings.Default.DaveJitCutInstall;

        public bool Uninstall => Settings.Default.Uninstall;

        public bool ClearCache => Settings.Default.ClearCache;

        public bool ClearShadowCache => Settings.Default.ClearShadowCache;

        public string File => Settings.Default.File;

        public string Package => Settings.Default.Package;

        public string Packages => Settings.Default.Packages;

        public string Json => Settings.Default.Json;

        public string Hash => Settings.Default.Hash;

        public bool JitCut => Settings.Default.JitCut;

        public bool Clean => Settings.Default.Clean;

        // Customized or added

        public int SessionId => Settings.Default.SessionId;

        /// <summary>
        /// Expression-bodied, so the translation runs again on every read rather than being cached.
        /// </summary>
        public string LogPath => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath);

        public string LogName => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName);

        public string LogLevel => Settings.Default.LogLevel;

        /// <summary>
        /// If Settings.LogName assigned, use it
        /// Otherwise, calculate it
        /// </summary>
        public string LogFileNameAndPathCalculated
        {
            get
            {
                // Captured once so the date and time parts of a generated name come from the same
                // instant.
                var now = DateTime.Now;
                // When LogName is empty, any run of characters other than ASCII letters and digits
                // is removed from the domain and user names. For example, domain "CORP-1" and user
                // "first.last" give "flexapp_CORP1_firstlast_<yyyyMMdd>_<HHmmss>.log".
                var logName = string.IsNullOrEmpty(LogName) ?
                    $"flexapp_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now.ToString("yyyyMMdd")}_{now.ToString("HHmmss")}.log" :
                    LogName;

                // The check is case-sensitive, so a configured name like "app.LOG" becomes
                // "app.LOG.log".
                if (!logName.EndsWith(".log"))
                {
                    logName += ".log";
                }

                // An empty LogPath falls back to the ProfileUnity folder under the environment
                // temp folder, while a configured path is trimmed and the name is not. If logName
                // is itself rooted, Path.Combine returns it unchanged and ignores the folder.
                var logNameAndPathResult = Path.Combine(
                            string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim(),
                            logName);

                return logNameAndPathResult;
            }
        }

        /// <summary>
        /// Relative, with no drive or root, so callers must combine it with a base path themselves.
        /// </summary>
        public string ProfileUnityRelativePath => @"Program Files\ProfileUnity";

        #region AZURE

        /// <summary>
        /// Azure values are constants, so changing them requires a code change rather than a
        /// settings edit.
        /// </summary>
        public string AzureEndpointSuffix => null;

        public string AzureEndpointProtocol => null;

        public int AzureMaximumConcurrency => 16;

        public int AzureInitialTransferSizeMb => 1;

        public int AzureMaximumTransferSizeMb => 1;

        #endregion AZURE

        #region S3

        /// <summary>
        /// S3 timeouts are typed as strings and always null here.
        /// </summary>
        public string S3ServiceUrl => null;

        public string S3ReadWriteTimeoutMs => null;

        public string S3TimeoutMs => null;

        #endregion S3
    }
}
