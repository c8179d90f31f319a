/*
 * Applies a requested log level and log path to each configured logging file. Run reads the target
 * values and the user-type selector from ISettingsManager, then walks ConfigFiles. For each file,
 * GetLoggingConfig picks one of four ILoggingConfig writers by the file's Type string, and the
 * private Set helper calls that writer's combined, level-only or path-only method according to the
 * file's own flags. Each write is bracketed by Get calls so the before and after values reach the
 * debug log. A failure on one file is logged and the loop moves on, but Run then returns false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using BrisaTec.ProfileUnity.Client.Configure.Files;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Configure
{
    internal class ConfigureClient : IConfigureClient
    {
        private readonly IAppPaths _appPaths;
        /// <summary>
        /// One writer per supported file type; GetLoggingConfig maps a ConfigFile.Type string to
        /// one of these four, all supplied through the constructor.
        /// </summary>
        private readonly IClientExeConfig _clientExeConfig;
        private readonly ICommonConfig _commonConfig;
        private readonly ILog4NetExeConfig _log4NetExeConfig;
        private readonly ILogManager _logManager;
        private readonly IBrisatecXml _brisatecXml;
        private readonly ISettingsManager _settingsManager;

        public ConfigureClient(
            IAppPaths appPaths,
            ISettingsManager settingsManager,
            ILogManager logManager,
            IClientExeConfig clientExeConfig,
            ICommonConfig commonConfig,
            IBrisatecXml brisatecXml,
            ILog4NetExeConfig log4NetExeConfig)
        {
            _appPaths = appPaths;
            _settingsManager = settingsManager;
            _logManager = logManager;
            _clientExeConfig = clientExeConfig;
            _commonConfig = commonConfig;
            _brisatecXml = brisatecXml;
            _log4NetExeConfig = log4NetExeConfig;
        }

        public bool Run()
        {
            _logManager.WriteInfo("ConfigureClient.Run start");

            var settingsLogLevel = _settingsManager.LogLevelToSet;
            var settingsLogPath = _settingsManager.LogPathToSet;

            _logManager.WriteInfo("settingsLogLevel               : " + settingsLogLevel);
            _logManager.WriteInfo("settingsLogPath                : " + settingsLogPath);
            _logManager.WriteInfo("settingsSetLogPathForUserType  : " + _settingsManager.SetLogPathForUserType);

            var commandSucceeded = false;
            foreach (var configFile in _settingsManager.ConfigFiles)
            {
                // The path may be written only when the file's UserType equals
                // SetLogPathForUserType, or when the selector is the literal "Both". Both
                // comparisons are ordinal and case-sensitive, so a selector of "both" matches only
                // a UserType spelled "both".
                var userTypeMatches = configFile.UserType == _settingsManager.SetLogPathForUserType;
                var userTypeIsBoth = _settingsManager.SetLogPathForUserType == "Both";
                var shouldUpdateFile = userTypeMatches || userTypeIsBoth;

                // Existence is checked up front for logging; a missing file is skipped inside the
                // try without counting as a failure.
                var fileExists = File.Exists(configFile.File);

                _logManager.WriteInfo("updating configFile");
                _logManager.WriteInfo("   File        : " + configFile.File);
                _logManager.WriteDebug(
                    $"   fileExists  : {fileExists}");
                _logManager.WriteDebug("   Type        : " + configFile.Type);
                _logManager.WriteDebug("   UserType    : " + configFile.UserType);
                _logManager.WriteDebug($"   SetLogPath  : {configFile.SetLogPath}");
                _logManager.WriteDebug($"   SetLogLevel : {configFile.SetLogLevel}");
                _logManager.WriteDebug("   ToLogPath   : " + configFile.LogPath);
                _logManager.WriteDebug("   ToLogLevel  : " + configFile.LogLevel);

                // Per-file values win over the command-wide ones, and an empty or null per-file
                // LogPath or LogLevel falls back to the settings value. For example, LogLevel ""
                // with LogLevelToSet "Debug" gives "Debug". Either value may still end up empty,
                // which the writers translate to their own defaults.
                var logPath = string.IsNullOrEmpty(configFile.LogPath) ? settingsLogPath : configFile.LogPath;
                var logLevel = string.IsNullOrEmpty(configFile.LogLevel) ? settingsLogLevel : configFile.LogLevel;

                _logManager.WriteDebug("   ToLogPath   : " + logPath);
                _logManager.WriteDebug("   ToLogLevel  : " + logLevel);
                _logManager.WriteDebug($"   userTypeMatches    : {userTypeMatches}");
                _logManager.WriteDebug($"   userTypeIsBoth     : {userTypeIsBoth}");
                _logManager.WriteDebug($"   setBothProperties  : {shouldUpdateFile}");

                // Resolved before the try, so an unrecognised Type throws ArgumentException out of
                // Run instead of being counted as a per-file failure.
                var loggingConfig = GetLoggingConfig(configFile.Type);

                try
                {
                    if (!fileExists)
                    {
                        _logManager.WriteDebug("   file does not exist, nothing to do");
                        continue;
                    }

                    // When the user type is selected, both level and path follow the file's own
                    // SetLogLevel and SetLogPath flags, and Set picks the writer call from them.
                    if (shouldUpdateFile)
                    {
                        _logManager.WriteDebug("   setting path and level");

                        loggingConfig.Get(
                            configFile.File,
                            out string initialLogLevel,
                            out string initialLogPath);

                        _logManager.WriteDebug("   initialLogPath  : " + initialLogPath);
                        _logManager.WriteDebug("   initialLogLevel : " + initialLogLevel);

                        Set(
                            loggingConfig,
                            configFile.File,
                            logLevel,
                            logPath,
                            configFile.SetLogLevel,
                            configFile.SetLogPath);

                        loggingConfig.Get(
                            configFile.File,
                            out string newLogLevel,
                            out string newLogPath);

                        _logManager.WriteDebug("   newLogPath      : " + newLogPath);
                        _logManager.WriteDebug("   newLogLevel     : " + newLogLevel);
                    }
                    else
                    {
                        _logManager.WriteDebug("   only setting level");

                        loggingConfig.Get(
                            configFile.File,
                            out string initialLogLevel,
                            out string initialLogPath);

                        _logManager.WriteDebug("   initialLogPath  : " + initialLogPath);
                        _logManager.WriteDebug("   initialLogLevel : " + initialLogLevel);

                        // Passing false for setLogPath means a file whose user type is not
                        // selected can at most have its level changed; if its SetLogLevel is also
                        // false, Set writes nothing.
                        Set(
                            loggingConfig,
                            configFile.File,
                            logLevel,
                            logPath,
                            configFile.SetLogLevel,
                            false);

                        loggingConfig.Get(
                            configFile.File,
                            out string newLogLevel,
                            out string newLogPath);

                        _logManager.WriteDebug("   newLogPath      : " + newLogPath);
                        _logManager.WriteDebug("   newLogLevel     : " + newLogLevel);
                    }
                }
                catch (Exception ex)
                {
                    // Any writer exception marks the run as failed but lets the remaining files be
                    // processed. This includes the InvalidOperationException thrown when a file
                    // lacks the expected elements.
                    commandSucceeded = true;
                    _logManager.WriteError(ex);
                }
            }

            _logManager.WriteInfo("ConfigureClient.Run end");

            // Returns true only when no file threw; Program turns this into exit code 0, otherwise
            // 1.
            return !commandSucceeded;
        }

        /// <summary>
        /// Matches the Type string exactly against the ConfigFileType member names, e.g.
        /// "CommonConfig" returns the CommonConfig writer; any other text throws.
        /// </summary>
        private ILoggingConfig GetLoggingConfig(string type)
        {
            if (type == ConfigFileType.BrisaTecXml.ToString())
            {
                return _brisatecXml;
            }

            if (type == ConfigFileType.ClientExeConfig.ToString())
            {
                return _clientExeConfig;
            }

            if (type == ConfigFileType.CommonConfig.ToString())
            {
                return _commonConfig;
            }

            if (type == ConfigFileType.Log4NetExeConfig.ToString())
            {
                return _log4NetExeConfig;
            }

            throw new ArgumentException("unexpected configFile.Type=" + type);
        }

        /// <summary>
        /// Chooses the narrowest writer call. With both flags set it uses the combined Set, which
        /// loads and saves the file once; with neither flag set nothing is written.
        /// </summary>
        private void Set(
            ILoggingConfig loggingConfig,
            string file,
            string logLevel,
            string logPath,
            bool setLogLevel,
            bool setLogPath)
        {
            if (setLogLevel
                && setLogPath)
            {
                loggingConfig.Set(file, logLevel, logPath);
            }
            else if (setLogLevel)
            {
                loggingConfig.SetLogLevel(file, logLevel);
            }
            else if (setLogPath)
            {
                loggingConfig.SetLogPath(file, logPath);
            }
        }
    }
}
