/*
 * Supplies log and install-path settings from the application's Settings, expanding environment
 * variables and filling in defaults when values are empty. LogFile combines LogName and LogPath
 * with computer info: with no configured name it builds one from the sanitized domain, user, date
 * and time. With no configured path it uses a ProfileUnity folder under the environment temp
 * directory.
 */
namespace BrisaTec.ProfileUnity.Client.AppV
{
	using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
	using BrisaTec.ProfileUnity.Client.AppV.Properties;
	using System;
	using System.IO;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Settings control logic.
	/// </summary>
	internal class SettingsManager : ISettingsManager
	{
		public string LogName => Environment.ExpandEnvironmentVariables(Settings.Default.LogName)?.Trim() ?? "";
		public string LogPath => Environment.ExpandEnvironmentVariables(Settings.Default.LogPath)?.Trim() ?? "";

		private IComputerInfo _computerInfo = null;

		public SettingsManager(IComputerInfo computerInfo)
		{
			_computerInfo = computerInfo;
		}

		public string ProfileUnityRelativePath
		{
            get
            {
                if (!string.IsNullOrEmpty(Settings.Default.ProfileUnityRelativePath))
                {
                    return Settings.Default.ProfileUnityRelativePath;
                }

                // This fixed relative path is used when the setting is null or empty.
                return @"Program Files\ProfileUnity";
            }
        }

		public string LogFile
		{
			get
			{
				var now = DateTime.Now;
				// Example: domain "CORP-1" and user "user.name" at 14:03:05 give
				// appv_CORP1_username_yyyyMMdd_140305.log, with the date in place of yyyyMMdd; the
				// regex drops every run of non-alphanumeric characters.
				var name = string.IsNullOrEmpty(LogName) ?
				                      string.Format("appv_{0}_{1}_{2}_{3}.log", Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", ""), Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", ""), now.ToString("yyyyMMdd"),
												now.ToString("HHmmss")) : LogName;
				// A configured LogName without the suffix gets ".log" appended. The check is
				// case-sensitive, so "x.LOG" becomes "x.LOG.log".
				if (!name.EndsWith(".log"))
				{
					name = name + ".log";
				}

				return Path.Combine(string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim(), name);
			}
		}

		public string LogLevel
		{
			get { return Settings.Default.LogLevel; }
		}

		public bool Debug
		{
			get { return Settings.Default.Debug; }
		}
	}
}
