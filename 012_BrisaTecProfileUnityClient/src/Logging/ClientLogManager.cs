/*
 * Builds one log file per module and feeds the base LogManager through Setup. The constructor
 * works out a folder and file name from the settings and computer info, calls Setup with the
 * module name as header ("default" when there is no module), and adds the instance to a static
 * registry. ReSetup runs the same derivation again under the base class lock, so a changed log
 * level, path or name takes effect. ReSetupAll does this for every instance ever built.
 * WriteHeader hands the program arguments and settings to LogDebuggingInfo to write the header.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Logging
{
    internal class ClientLogManager : LogManager
    {
        #region Fields

        /// <summary>
        /// Shared by every instance. Each constructor adds to it and nothing removes from it, so
        /// ReSetupAll reaches every log manager built during the process.
        /// </summary>
        private static readonly List<ClientLogManager> Instances = new List<ClientLogManager>();

        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        private readonly ISettingsManager _settingsManager;
        private string _logPath;

        private readonly Model.Module? _module;

        #endregion Fields

        #region Constructors

        public ClientLogManager(ISettingsManager settingsManager, IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator, Model.Module? module)
        {
            _settingsManager = settingsManager;
            _computerInfo = computerInfo;
            _environmentVariableTranslator = environmentVariableTranslator;
            _module = module;                    

            var header = !_module.HasValue ? "default" : _module.ToString();
            // The file name carries a timestamp, so each derivation here or in ReSetup names a new
            // file unless LogName is set.
            _logPath = System.IO.Path.Combine(GetLogPath(), GetLogName(_module));
            Setup(_settingsManager.LogLevel, _logPath, header);

            // Registered only after Setup has run, so ReSetupAll never sees a half-built instance.
            Instances.Add(this);
        }
        public void ReSetupAll()
        {
            WriteDebug("running ReSetupAll to adjust log level and or log path");
            WriteDebug($"   Instances.count : {Instances.Count}");

            // Loops over the shared static list, not just this instance, so calling this on any
            // one manager reconfigures all of them.
            foreach (var instance in Instances)
            {
                instance.Shutdown();
                instance.ReSetup();
            }

            WriteDebug("finished running ReSetupAll to adjust log level and or log path");
        }

        public void ReSetup()
        {
            // _lock and _loaded belong to the base class. Taking the lock keeps other log writes
            // from running between Shutdown and Setup.
            lock (_lock)
            {
                var logLevel = _settingsManager.LogLevel;
                _logPath = System.IO.Path.Combine(GetLogPath(), GetLogName(_module));
                var header = !_module.HasValue ? "default" : _module.ToString();

                Shutdown();
                Setup(logLevel, _logPath, header);
                _loaded = false;
            }
        }

        #endregion Constructors

        #region Methods

        public string LogFileNameAndPathWithModule()
        {
            return _logPath;
        }

        /// <summary>
        /// Unlike _logPath, the name is built without a module and recomputed on each call, so a
        /// timestamped name gets a new time every time.
        /// </summary>
        internal string LogFileNameAndPath()
        {
            return System.IO.Path.Combine(GetLogPath(), GetLogName());
        }

        private string GetLogPath()
        {
            // A configured LogPath has its environment variables expanded and is trimmed. Without
            // one, logs go to a ProfileUnity folder under the temp directory.
            if (!string.IsNullOrEmpty(_settingsManager.LogPath))
                return Environment.ExpandEnvironmentVariables(_settingsManager.LogPath).Trim();

            return System.IO.Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");
        }

        private string GetLogName(Model.Module? module = null)
        {
            // With no configured LogName, the name is built from the module, the mode flags, the
            // domain, the user and the local time.
            if (string.IsNullOrEmpty(_settingsManager.LogName))
            {
                var logModule = "";
                if (module.HasValue)
                {
                    logModule = "_" + module.Value.ToString();
                }

                var additionalLogName = "";
                // Each mode flag that is set adds its name in a fixed order: Logon, then Logoff,
                // then UserLogonPush. Logon and Logoff together give "LogonLogoff".
                if ((_settingsManager.Mode & ConfigurationMode.Logon) == ConfigurationMode.Logon)
                {
                    additionalLogName += ConfigurationMode.Logon;
                }

                if ((_settingsManager.Mode & ConfigurationMode.Logoff) == ConfigurationMode.Logoff)
                {
                    additionalLogName += ConfigurationMode.Logoff;
                }

                if ((_settingsManager.Mode & ConfigurationMode.UserLogonPush) == ConfigurationMode.UserLogonPush)
                {
                    additionalLogName += ConfigurationMode.UserLogonPush;
                }

                if (!string.IsNullOrEmpty(additionalLogName))
                {
                    // The "Async_" marker is added only when at least one mode flag is set. With
                    // AsyncModule but no flags, nothing is added.
                    additionalLogName = "_" + (_settingsManager.AsyncModule ? "Async_" : "") + additionalLogName;
                }

                var logDateTime = DateTime.Now;

                // The regex removes every non-alphanumeric character from the domain and user. For
                // example, with no module, only Logon set, AsyncModule true, domain "AD-1" and
                // user "user.name", the result is
                // client_Async_Logon_AD1_username_yyyyMMdd_HHmmssfff.log.
                return $"client{logModule}{additionalLogName}_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{logDateTime.ToString("yyyyMMdd")}_{logDateTime.ToString("HHmmssfff")}.log";
            }

            // A configured LogName is expanded through the translator, which does not log, and
            // trimmed. The ".log" check is case-sensitive, so "trace" becomes "trace.log".
            var result = _environmentVariableTranslator.ReplaceWithoutLogging(_settingsManager.LogName).Trim();

            if (!result.EndsWith(".log"))
                result += ".log";

            return result;
        }

        protected override void WriteHeader()
        {
            var logDebuggingInfo = new LogDebuggingInfo(_computerInfo, this);
            logDebuggingInfo.Log(Program.Args, _settingsManager);
        }

        #endregion Methods
    }
}
