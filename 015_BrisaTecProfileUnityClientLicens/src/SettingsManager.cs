/*
 * Exposes service settings from Properties.Settings.Default. It expands environment variables in
 * the log name and path and supplies defaults for blank values. LogFile combines these into a full
 * path; with no configured name, the file is named after the domain, the user and the current
 * time. The four license messages return a fixed default when unset; otherwise they return the
 * configured text, cut to 300 characters, with each double quote doubled.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public class SettingsManager : ISettingsManager, IAppPathSettings
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

        public SettingsManager(IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            _computerInfo = computerInfo;
            _environmentVariableTranslator = environmentVariableTranslator;
        }

        /// <summary>
        /// A null result from the translator becomes empty, so the IsNullOrEmpty checks in LogFile
        /// cover it.
        /// </summary>
        public string LogName =>
            (_environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.LogName) ?? "").Trim();

        public string LogPath =>
            (_environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.LogPath) ?? "").Trim();

        /// <summary>
        /// Falls back only on null or empty. Unlike the log settings, no environment expansion or
        /// trimming is applied.
        /// </summary>
        public string ProfileUnityRelativePath =>
            !string.IsNullOrEmpty(Properties.Settings.Default.ProfileUnityRelativePath)
                ? Properties.Settings.Default.ProfileUnityRelativePath
                : @"Program Files\ProfileUnity";

        /// <summary>
        /// Recomputed on each read, so the default name follows the clock. Example: domain 'CORP-1'
        /// and user 'j.doe' give
        /// clientlicensingservice_CORP1_jdoe_&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;.log under
        /// TEMP\ProfileUnity when LogPath is blank. The '.log' check is case-sensitive, so 'x.LOG'
        /// becomes 'x.LOG.log'.
        /// </summary>
        public string LogFile
        {
            get
            {
                var date = DateTime.Now;
                var logName = string.IsNullOrEmpty(LogName)
                    ? string.Format("clientlicensingservice_{0}_{1}_{2}_{3}.log",
                        Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", ""),
                        Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", ""),
                        date.ToString("yyyyMMdd"), date.ToString("HHmmss"))
                    : LogName;
                if (!logName.EndsWith(".log")) logName += ".log";
                return Path.Combine(
                    string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim(),
                    logName);
            }
        }

        public string LogLevel => Properties.Settings.Default.LogLevel;

        /// <summary>
        /// Truncation happens before quote doubling, so a result can exceed 300 characters.
        /// Example: 'Call "IT"' becomes 'Call ""IT""'. A whitespace-only setting also counts as
        /// unset.
        /// </summary>
        public string LicenseUpdateFailedLicenseDoesNotExist
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Properties.Settings.Default.LicenseUpdateFailedLicenseDoesNotExist))
                    return "License does not exist to update.";

                if (Properties.Settings.Default.LicenseUpdateFailedLicenseDoesNotExist.Length <= 300)
                    return Properties.Settings.Default.LicenseUpdateFailedLicenseDoesNotExist.Replace("\"", "\"\"");
                return Properties.Settings.Default.LicenseUpdateFailedLicenseDoesNotExist
                    .Substring(0, 300).Replace("\"", "\"\"");
            }
        }

        /// <summary>
        /// Same rules as above, with its own default text.
        /// </summary>
        public string LicenseRequestTimedOut
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Properties.Settings.Default.LicenseRequestTimedOut))
                    return "No ProfileUnity License Server could be contacted, Please contact your system administrator.";

                if (Properties.Settings.Default.LicenseRequestTimedOut.Length <= 300)
                    return Properties.Settings.Default.LicenseRequestTimedOut.Replace("\"", "\"\"");
                return Properties.Settings.Default.LicenseRequestTimedOut.Substring(0, 300).Replace("\"", "\"\"");
            }
        }

        /// <summary>
        /// Same rules as above, with its own default text.
        /// </summary>
        public string LicenseLoginFailedNoLicensesAvailable
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Properties.Settings.Default.LicenseLoginFailedNoLicensesAvailable))
                    return "Login Failed (no licenses available).";

                if (Properties.Settings.Default.LicenseLoginFailedNoLicensesAvailable.Length <= 300)
                    return Properties.Settings.Default.LicenseLoginFailedNoLicensesAvailable.Replace("\"", "\"\"");
                return Properties.Settings.Default.LicenseLoginFailedNoLicensesAvailable.Substring(0, 300)
                    .Replace("\"", "\"\"");
            }
        }

        /// <summary>
        /// Same rules as above, with its own default text.
        /// </summary>
        public string LicenseUpdateFailedNoLicenseAvailable
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Properties.Settings.Default.LicenseUpdateFailedNoLicenseAvailable))
                    return "Update Failed (no licenses available).";

                if (Properties.Settings.Default.LicenseUpdateFailedNoLicenseAvailable.Length <= 300)
                    return Properties.Settings.Default.LicenseUpdateFailedNoLicenseAvailable.Replace("\"", "\"\"");
                return Properties.Settings.Default.LicenseUpdateFailedNoLicenseAvailable.Substring(0, 300)
                    .Replace("\"", "\"\"");
            }
        }
    }
}
