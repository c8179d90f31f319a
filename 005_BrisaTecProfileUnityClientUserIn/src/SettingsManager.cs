/*
 * Read-only view over the designer-generated settings, which the rest of the client resolves
 * through several settings interfaces. Most properties pass values through unchanged. Log name and
 * path have environment variables expanded, and the relative install path and the log file get
 * defaults. The custom init path falls back to a machine registry value named after the shim type.
 * The storage-related members return fixed nulls or constants, so no cloud endpoint settings come
 * from this program's configuration.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;

namespace BrisaTec.ProfileUnity.Client.UserInit
{
    internal class SettingsManager : ISettingsManager,
        IAppPathSettings,
        IS3Settings,
        IGoogleSettings,
        IAzureSettings
    {
        public string LogName => _environmentVariableTranslator.ReplaceWithoutLogging(UserInit.Properties.Settings.Default.LogName);
        public string LogPath => _environmentVariableTranslator.ReplaceWithoutLogging(UserInit.Properties.Settings.Default.LogPath);
        public string CustomInitFileNameAndPath => UserInit.Properties.Settings.Default.CustomInitFileNameAndPath;

        /// <summary>
        /// An empty setting falls back to the same relative folder as the designer default, built
        /// with the platform separator, so clearing the value cannot leave an empty relative path.
        /// </summary>
        public string ProfileUnityRelativePath => (string.IsNullOrEmpty(UserInit.Properties.Settings.Default.ProfileUnityRelativePath)) ? $"Program Files{Path.DirectorySeparatorChar}ProfileUnity" : UserInit.Properties.Settings.Default.ProfileUnityRelativePath;
        public StringCollection UsersExcludedFromProfileUnity => UserInit.Properties.Settings.Default.UsersExcludedFromProfileUnity;
        public string LogLevel => UserInit.Properties.Settings.Default.LogLevel;

        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        private readonly IRegistryManager _registryManager;

        /// <summary>
        /// Builds the full log path on every read, so the timestamp can change between calls. With
        /// no LogName, domain "AB-1" and user "x.y" give
        /// shiminit_AB1_xy_&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;.log, since the regex drops every run of
        /// non-alphanumeric characters.
        /// </summary>
        public string LogFileNameAndPathCalculated
        {
            get
            {
                var now = DateTime.Now;
                var logName = (
                    string.IsNullOrEmpty(LogName)
                    ? $"shiminit_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now.ToString("yyyyMMdd")}_{now.ToString("HHmmss")}.log"
                    : LogName
                    );

                // The check is case-sensitive, so a configured name "run.LOG" becomes
                // "run.LOG.log".
                if (!logName.EndsWith(".log"))
                {
                    logName += ".log";
                }

                var encodedLogName = logName;

                // An empty LogPath puts the file in a fixed subfolder of the environment temp
                // path; a configured path only has its surrounding whitespace trimmed.
                return Path.Combine(
                    string.IsNullOrEmpty(LogPath)
                    ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity")
                    : LogPath.Trim(),
                    encodedLogName
                    );
            }
        }

        public bool RunClientExeFirst => UserInit.Properties.Settings.Default.RunClientExeFirst;
        public int DelayBeforeRunningClientExeInMs => UserInit.Properties.Settings.Default.DelayBeforeRunningClientExeInMs;

        public string CustomInitFileNameAndPathCalculated
        {
            get
            {
                // note that we dont want to use ifNullCalc() etc here because
                // (a) CustomInitFileNameAndPath may be empty string and it should apply
                // (b) we are getting an optional value, if there is an exception there 
                //     are protections further downstream as the caller is expecting nulls
                if (string.IsNullOrEmpty(CustomInitFileNameAndPath))
                {
                    // With no configured path, this reads the HKLM value named after the
                    // ShimInitType setting, e.g. "UserInit". An empty or missing value becomes
                    // null, which lets RunInit fall back to the registry userinit or the system
                    // executable.
                    var result = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", ShimInitType, RegistryView.Default);
                    if (string.IsNullOrEmpty(result))
                    {
                        return null;
                    }

                    return result;
                }

                return CustomInitFileNameAndPath;
            }
        }

        public string CustomInitArgs => UserInit.Properties.Settings.Default.CustomInitArgs;
        public string ShimInitType => UserInit.Properties.Settings.Default.ShimInitType;


        public string S3ServiceUrl => null;
        public string S3ReadWriteTimeoutMs => null;
        public string S3TimeoutMs => null;



        public string AzureEndpointSuffix => null;

        public string AzureEndpointProtocol => null;

        public int AzureMaximumConcurrency => 16;

        public int AzureInitialTransferSizeMb => 1;

        public int AzureMaximumTransferSizeMb => 1;

        public SettingsManager(
            IComputerInfo computerInfo,
            IRegistryManager registryManager,
            IEnvironmentVariableTranslator environmentVariableTranslator
            )
        {
            _computerInfo = computerInfo;
            _registryManager = registryManager;
            _environmentVariableTranslator = environmentVariableTranslator;
        }

    }
}
