/*
 * Supplies the service's settings through several interfaces. Every property access reads the
 * default settings object again instead of caching, so later changes to those settings show up.
 * The name, path and data-file strings have environment variables expanded by the translator, with
 * null turned into empty and whitespace trimmed. LogFile builds a full log path from the name and
 * folder settings, with fallbacks for both. The cloud-storage members return fixed values, except
 * the two S3 timeouts.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.CmdService.Properties;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.CmdService
{
    internal class SettingsManager : ISettingsManager, IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

        public SettingsManager(IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            _computerInfo = computerInfo;
            _environmentVariableTranslator = environmentVariableTranslator;
        }

        /// <summary>
        /// A null result becomes an empty string, so callers such as LogFile can test with
        /// IsNullOrEmpty.
        /// </summary>
        public string LogName => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName) ?? "").Trim();
        public string LogPath => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath) ?? "").Trim();

        /// <summary>
        /// Unlike the neighbouring paths, this one is neither expanded nor trimmed. An empty value
        /// falls back to the ProfileUnity folder under Program Files, given without a drive.
        /// </summary>
        public string ProfileUnityRelativePath => string.IsNullOrEmpty(Settings.Default.ProfileUnityRelativePath) ? "Program Files\\ProfileUnity" : Settings.Default.ProfileUnityRelativePath;
        public string DataFolder => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.DataFolder) ?? "").Trim();
        public string DataFile => (_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.DataFile) ?? "").Trim();
        public int ServiceStartupDelayInMs => Settings.Default.ServiceStartupDelayInMs;
        public int CmdTimeoutInMs => Settings.Default.CmdTimeoutInMs;
        public int DataWatcherDelayInMs => Settings.Default.DataWatcherDelayInMs;
        public string LogFile
        {
            get
            {
                // Now is read once, so the date and time parts come from the same instant.
                var now = DateTime.Now;
                // With no LogName set, the name joins the domain and user names with each run of
                // non-alphanumeric characters removed, then the date and time. For example, domain
                // "MY-DOM" and user "a.b" give cmdservice_MYDOM_ab_<yyyyMMdd>_<HHmmss>.log.
                var fileName = string.IsNullOrEmpty(LogName) ? $"cmdservice_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now.ToString("yyyyMMdd")}_{now.ToString("HHmmss")}.log" : LogName;

                // The check is case-sensitive, so a LogName of "x.LOG" becomes "x.LOG.log".
                if (!fileName.EndsWith(".log")) fileName += ".log";

                // An empty LogPath falls back to a ProfileUnity folder under the computer's temp
                // folder.
                var logDir = string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim();
                // Path.Combine returns the file name alone when it is rooted, so a LogName holding
                // a full path overrides the folder.
                return Path.Combine(logDir, fileName);
            }
        }
        public string LogLevel => Settings.Default.LogLevel;
        public int JobDelayInMs => Settings.Default.JobDelayInMs;
        public bool IcaConnectTriggeredByRemoteConnect => Settings.Default.IcaConnectTriggeredByRemoteConnect;
        public bool IcaConnectTriggerBySessionUnlock => Settings.Default.IcaConnectTriggerBySessionUnlock;
        public bool IcaDisconnectTriggeredByRemoteDisconnect => Settings.Default.IcaDisconnectTriggeredByRemoteDisconnect;
        public bool IcaDisconnectTriggeredBySessionLock => Settings.Default.IcaDisconnectTriggeredBySessionLock;
        public bool RunClientOptimizationLodctr => Settings.Default.RunClientOptimizationLodctr;
        public bool RunClientOptimizationPcoip => Settings.Default.RunClientOptimizationPcoip;
        public bool RunClientOptimizationPrecache => Settings.Default.RunClientOptimizationPrecache;
        public int MonitorRegUserInitForXMs => Settings.Default.MonitorRegUserInitForXMs;
        public int MonitorRegUserInitDelaySetMs => Settings.Default.MonitorRegUserInitDelaySetMs;
        public bool AppStreamPrewarm => Settings.Default.AppStreamPrewarm;
        public int AppStreamPrewarmDelay => Settings.Default.AppStreamPrewarmDelay;
        public int DetachProfileDiskDelay => Settings.Default.DetachProfileDiskDelay;
        public bool LogoffRestarts => Settings.Default.LogoffRestarts;
        public bool LogoffShutsdown => Settings.Default.LogoffShutsdown;
        public int LogoffShutdownRestartDelayMs => Settings.Default.LogoffShutdownRestartDelayMs;
        public int DeleteLogsOlderThanNMinutes => Settings.Default.DeleteLogsOlderThanNMinutes;
        public int CleanupLogsOnLogonInitialDelayMs => Settings.Default.CleanupLogsOnLogonInitialDelayMs;
        public int CleanupLogsOnLogonLoopDelayMs => Settings.Default.CleanupLogsOnLogonLoopDelayMs;
        public bool RunAppAttachIntegration => Settings.Default.RunAppAttachIntegration;
        /// <summary>
        /// Fixed values, not taken from settings: 16 concurrent transfers, and 1 MB for both the
        /// initial and the maximum transfer size.
        /// </summary>
        public string AzureEndpointSuffix { get { return null; } }
        public string AzureEndpointProtocol { get { return  null; } }
        public int AzureMaximumConcurrency { get { return 16; } }
        public int AzureInitialTransferSizeMb { get { return 1; } }
        public int AzureMaximumTransferSizeMb { get { return 1; } }
        public string S3ServiceUrl { get { return null; } }
        /// <summary>
        /// Both S3 timeouts are strings, returned exactly as stored in settings, with no parsing.
        /// </summary>
        public string S3ReadWriteTimeoutMs => Settings.Default.S3ReadWriteTimeoutMs;
        public string S3TimeoutMs => Settings.Default.S3TimeoutMs;
    }
}
