using System;
using System.Linq;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup
{
    /// <summary>
    /// <see cref="ISettingsManager"/> <inheritdoc cref="ISettingsManager"/>
    /// </summary>
    internal class SettingsManager : ISettingsManager
    {
        /// <summary>
        /// Supplies the domain, user name and temp folder used only when LogName or LogPath is
        /// empty.
        /// </summary>
        private readonly IComputerInfo _computerInfo;

        /// <summary>
        /// Not suitable for deployment and config update (uses only user.config for now), used currently as Property Transform by InstallUtility (i.e. at design time)
        /// </summary>
        public string LogName => ( Environment.ExpandEnvironmentVariables(Properties.Settings.Default.LogName) ?? "" ).Trim();

        /// <summary>
        /// Not suitable for deployment and config update (uses only user.config for now), used currently as Property Transform by InstallUtility (i.e. at design time)
        /// </summary>
        public string LogPath => ( Environment.ExpandEnvironmentVariables(Properties.Settings.Default.LogPath) ?? "" ).Trim();

        /// <summary>
        /// The relative path of the ProfileUnity install directory from the root of the Windows drive (ex: "Program Files\ProfileUnity" for %SystemDrive%\Program Files\ProfileUnity)
        /// </summary>
        /// <remarks>If not specified via config file or command-line we will assume the default which is Program Files\ProfileUnity</remarks>
        public string ProfileUnityRelativePath
        {
            get
            {
                // A null or empty setting falls back to the default path, but a whitespace-only
                // value is returned as it is.
                return string.IsNullOrEmpty(Properties.Settings.Default.ProfileUnityRelativePath)
                    ? @"Program Files\ProfileUnity"
                    : Properties.Settings.Default.ProfileUnityRelativePath;
            }
        }

        /// <summary>
        /// These five members always return null.
        /// </summary>
        public string AzureEndpointSuffix => null;

        public string AzureEndpointProtocol => null;

        public string S3ServiceUrl => null;

        public string S3ReadWriteTimeoutMs => null;

        public string S3TimeoutMs => null;

        /// <summary>
        /// Will the path and file name to use for logging, uses <see cref="LogPath"/> and <see cref="LogName"/>
        /// </summary>
        public string LogFile
        {
            get
            {
                // Now is read once so the date and time parts match, but each read of LogFile
                // builds a new name. With LogName empty, two reads a second apart name two
                // different files.
                DateTime now = DateTime.Now;
                // Non-alphanumerics are stripped. For example, domain "DOM-1" and user "a.b" give
                // "shortcutcleanup_DOM1_ab_yyyyMMdd_HHmmss.log" with the current date and time.
                string logName = string.IsNullOrEmpty(LogName)
                    ? $"shortcutcleanup_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now.ToString("yyyyMMdd")}_{now.ToString("HHmmss")}.log"
                    : LogName;
                // The check is case-sensitive, so a LogName of "run.LOG" becomes "run.LOG.log".
                if (!logName.EndsWith(".log"))
                {
                    logName += ".log";
                }
                // An empty LogPath puts the log under %TEMP%\ProfileUnity.
                return System.IO.Path.Combine(
                    string.IsNullOrEmpty(LogPath)
                        ? System.IO.Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity")
                        : LogPath.Trim(),
                    logName
                );
            }
        }

        /// <summary>
        /// See <see cref="ILogManager.ILogManager(string, string)"/>
        /// </summary>
        /// <remarks>Will attempt to use value from config file.</remarks>
        public string LogLevel => Properties.Settings.Default.LogLevel;

        /// <summary>
        /// See <see cref="ISettingsManager.WaitMaxInMs"/>
        /// </summary>
        public int WaitMaxInMs => Properties.Settings.Default.WaitMaxInMs;

        /// <summary>
        /// See <see cref="ISettingsManager.WaitIntervalInMs"/>
        /// </summary>
        public int WaitIntervalInMs => Properties.Settings.Default.WaitIntervalInMs;

        /// <summary>
        /// See <see cref="ISettingsManager.WaitAdditionalInMs"/>
        /// </summary>
        public int WaitAdditionalInMs => Properties.Settings.Default.WaitAdditionalInMs;

        /// <summary>
        /// See <see cref="ISettingsManager.WaitForProcess"/>
        /// </summary>
        public string WaitForProcess => Properties.Settings.Default.WaitForProcess;

        /// <summary>
        /// See <see cref="ISettingsManager.Debug"/>
        /// </summary>
        public bool Debug => Properties.Settings.Default.Debug;

        public string ForceRefreshFolder => Properties.Settings.Default.ForceRefreshFolder;

        public int WaitMsBeforeCreateForceRefresh => Properties.Settings.Default.WaitMsBeforeCreateForceRefresh;

        public int WaitMsBeforeDeleteForceRefresh => Properties.Settings.Default.WaitMsBeforeDeleteForceRefresh;

        /// <summary>
        /// ctor, injects! see INTERFACE for details <inheritdoc cref="ISettingsManager"/>
        /// </summary>
        /// <param name="computerInfo"> <inheritdoc cref="ISettingsManager"/> </param>
        public SettingsManager(IComputerInfo computerInfo)
        {
            // There is no null check here; a null value fails only when LogFile needs the user,
            // domain or temp folder.
            _computerInfo = computerInfo;
        }
    }
}
