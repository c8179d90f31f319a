/*
 * Serves this tool's settings from Settings.Default, reading them on each access so values mapped
 * in Main are seen. Log name and path get environment variables expanded and are trimmed. A
 * default log file location and name are derived from the computer info, and the cloud storage
 * members return fixed values.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.TokenCache.Properties;

namespace BrisaTec.ProfileUnity.Client.TokenCache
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
		/// A null result from the translator becomes "", so the empty checks in LogFile treat it as
		/// unset.
		/// </summary>
		public string LogName =>
			(_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName) ?? "").Trim();

		public string LogPath =>
			(_environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath) ?? "").Trim();

		/// <summary>
		/// Falls back to the same default as the settings file when the stored value is empty.
		/// </summary>
		public string ProfileUnityRelativePath =>
			string.IsNullOrEmpty(Settings.Default.ProfileUnityRelativePath)
				? @"Program Files\ProfileUnity"
				: Settings.Default.ProfileUnityRelativePath;

		/// <summary>
		/// This tool uses no cloud storage, so these endpoint and timeout settings are constants
		/// (null, or the transfer values the other programs use).
		/// </summary>
		public string AzureEndpointSuffix => null;
		public string AzureEndpointProtocol => null;
		public int AzureMaximumConcurrency => 16;
		public int AzureInitialTransferSizeMb => 1;
		public int AzureMaximumTransferSizeMb => 1;
		public string S3ServiceUrl => null;
		public string S3ReadWriteTimeoutMs => null;
		public string S3TimeoutMs => null;

		/// <summary>
		/// Recomputed on every get, so two reads can give different timestamps; the logger binding
		/// reads it once.
		/// </summary>
		public string LogFile
		{
			get
			{
				var now = DateTime.Now;
				// Non-alphanumerics are stripped, e.g. domain "CORP-1" and user "j.doe" give
				// "tokencache_CORP1_jdoe_<date>_<time>.log".
				var logFileBaseName = string.IsNullOrEmpty(LogName)
					? $@"tokencache_{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_{now:yyyyMMdd}_{now:HHmmss}.log"
					: LogName;
				// The check is case-sensitive, so a LogName of "run.LOG" becomes "run.LOG.log".
				if (!logFileBaseName.EndsWith(".log"))
				{
					logFileBaseName += ".log";
				}

				// Without LogPath, the file goes to a ProfileUnity folder under the temp
				// directory.
				return Path.Combine(
					string.IsNullOrEmpty(LogPath) ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity") : LogPath.Trim(),
					logFileBaseName);
			}
		}

		public string LogLevel =>
			Settings.Default.LogLevel;

		public string RegPath =>
			Settings.Default.RegPath;
	}
}
