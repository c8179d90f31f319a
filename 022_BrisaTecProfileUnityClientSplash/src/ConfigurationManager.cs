using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Splash.Interface;
using BrisaTec.ProfileUnity.Client.Splash.Properties;

namespace BrisaTec.ProfileUnity.Client.Splash
{
    /// <summary>
    ///   The splash's settings (Properties.Settings after the switches and the common config file),
    ///   laid out as the Logoff program's ConfigurationManager with the logo and colour settings added.
    /// </summary>
    internal class ConfigurationManager : IConfigurationManager
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

        /// <summary>
        /// NinjectSetup resolves this class while it loads, before ILogManager is bound, so it takes
        /// nothing that logs (no IFileManager).
        /// </summary>
        public ConfigurationManager(
            IComputerInfo computerInfo,
            IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            _computerInfo = computerInfo;
            _environmentVariableTranslator = environmentVariableTranslator;
        }

        private string ProfileUnitySubFolder => "ProfileUnity";
        private string ClientSubFolder => "Client";
        private string UseClientSubfolderIdentifyingFile => "uninstall.exe";

        /// <summary>
        /// Variables are expanded on every read, and the result may be null or empty.
        /// </summary>
        public string DestinationPathRaw => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.DestinationPath);
        public string LogPath => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath);
        public string LogName => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName);
        /// <summary>
        /// An empty setting falls back to Program Files\ProfileUnity, a relative path without a
        /// drive.
        /// </summary>
        public string ProfileUnityRelativePath => string.IsNullOrEmpty(Settings.Default.ProfileUnityRelativePath) ? @"Program Files\ProfileUnity" : Settings.Default.ProfileUnityRelativePath;
        /// <summary>
        /// These cloud values are fixed here and no setting changes them.
        /// </summary>
        public string AzureEndpointSuffix => null;
        public string AzureEndpointProtocol => null;
        public int AzureMaximumConcurrency => 16;
        public int AzureInitialTransferSizeMb => 1;
        public int AzureMaximumTransferSizeMb => 1;
        public bool Silent => Settings.Default.Silent;
        public bool Shutdown => Settings.Default.Shutdown;
        public bool Restart => Settings.Default.Restart;

        /// <summary>The raw path if set, else Program Files\ProfileUnity, with \Client when that holds uninstall.exe.</summary>
        public string DestinationPathCalculated
        {
            get
            {
                // An empty raw path means ProfileUnity under the Program Files folder, for example
                // C:\Program Files\ProfileUnity.
                string destinationPath = string.IsNullOrEmpty(DestinationPathRaw)
                    ? Path.Combine(_computerInfo.EnvironmentProgramFiles, ProfileUnitySubFolder)
                    : DestinationPathRaw;
                // An uninstall.exe in the folder sends the result into its Client subfolder; the
                // disk is checked on every read, so the answer can change between reads.
                if (File.Exists(Path.Combine(destinationPath, UseClientSubfolderIdentifyingFile)))
                {
                    destinationPath = Path.Combine(destinationPath, ClientSubFolder);
                }

                return destinationPath;
            }
        }

        public string LogLevel => Settings.Default.LogLevel;

        /// <summary>
        /// LogName, or splash_DOMAIN_user_yyyyMMdd_HHmmss.log, in LogPath (the client passes its own log
        /// folder with /LogPath), else in %temp%\ProfileUnity.
        /// </summary>
        public string LogFileNameAndPathCalculated
        {
            get
            {
                // Reading the clock once keeps the date and time parts from the same instant; each
                // get stamps a new time.
                DateTime now = DateTime.Now;
                // LogName is not trimmed, unlike LogPath, so any spaces stay in the file name.
                string logNameRaw = string.IsNullOrEmpty(LogName)
                    ? string.Format("splash_{0}_{1}_{2}_{3}.log", Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", ""),
                        Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", ""),
                        now.ToString("yyyyMMdd"), now.ToString("HHmmss"))
                    : LogName;
                // The check is case-sensitive, so "x.LOG" becomes "x.LOG.log".
                if (!logNameRaw.EndsWith(".log"))
                {
                    logNameRaw += ".log";
                }

                // A LogPath of only spaces passes the empty check and trims to empty, so
                // Path.Combine returns the bare name, relative to the current directory.
                return Path.Combine(string.IsNullOrEmpty(LogPath)
                    ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity")
                    : LogPath.Trim(), logNameRaw);
            }
        }

        public string S3ServiceUrl => null;
        /// <summary>
        /// Both timeouts stay strings here, and parsing is left to the caller.
        /// </summary>
        public string S3ReadWriteTimeoutMs => Settings.Default.S3ReadWriteTimeoutMs;
        public string S3TimeoutMs => Settings.Default.S3TimeoutMs;
        public string ScriptName => Settings.Default.ScriptName;
        /// <summary>
        /// Only the logo location has variables expanded; the size and colour settings are passed
        /// on as written.
        /// </summary>
        public string LogoImageLocation => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogoImageLocation);
        public string LogoSizeMode => Settings.Default.LogoSizeMode;
        public string LogoForeColor => Settings.Default.LogoForeColor;
        public string LogoBackColor => Settings.Default.LogoBackColor;
        public string SplashForeColor => Settings.Default.SplashForeColor;
        public string SplashBackColor => Settings.Default.SplashBackColor;
    }
}
