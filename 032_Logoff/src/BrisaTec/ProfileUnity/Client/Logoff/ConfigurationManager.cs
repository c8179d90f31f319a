/*
 * Turns the logoff program's settings into usable values. It reads Settings.Default, expands
 * environment variables in the path and name settings through the translator, and falls back to
 * computed defaults when a setting is empty. The class implements several settings interfaces, so
 * the program, the log setup and the cloud-storage helpers read the same configured values. Most
 * properties are worked out again on every read. Only TemporaryPath caches its result.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Logoff.Interface;
using Microsoft.Win32;
// ReSharper disable InconsistentNaming

namespace BrisaTec.ProfileUnity.Client.Logoff
{
	/// <summary>
	///   Initialize the program with common properties.
	/// </summary>
	internal class ConfigurationManager : IConfigurationManager, IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
	{
		private readonly IComputerInfo _computerInfo;
		private readonly IFileManager _fileManager;
		private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
		private readonly IRegistryManager _registryManager;
		/// <summary>
		/// Cache for TemporaryPath. It stays null until the first read, and an empty result is
		/// looked up again on the next read.
		/// </summary>
		private string _tempPath;

		#region ctor
		public ConfigurationManager(
			IComputerInfo computerInfo,
			IFileManager fileManager,
			IEnvironmentVariableTranslator environmentVariableTranslator,
			IRegistryManager registryManager
			)
		{
			this._computerInfo = computerInfo;
			this._fileManager = fileManager;
			this._environmentVariableTranslator = environmentVariableTranslator;
			this._registryManager = registryManager;
		}
		#endregion ctor

		#region Private Properties (Internal use only, no external dependency)

		private string ProfileUnitySubFolder => "ProfileUnity";
		private string ClientSubFolder => "Client";
		/// <summary>
		/// If this file is found under the destination folder, the client files sit in the Client
		/// subfolder (see DestinationPathCalculated).
		/// </summary>
		private string UseClientSubfolderIdentifyingFile => "uninstall.exe";
		#endregion

		#region Interface Properties
		/* Explained in Interface Documentation */
		public string DestinationPathRaw => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.DestinationPath);
		/// <summary>
		/// LogPath and LogName feed LogFileNameAndPathCalculated, which NinjectSetup reads before
		/// the log manager is bound.
		/// </summary>
		public string LogPath => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogPath);
		public string LogName => _environmentVariableTranslator.ReplaceWithoutLogging(Settings.Default.LogName);
		/// <summary>
		/// An empty or null setting falls back to the same value the generated Settings class uses
		/// as its default.
		/// </summary>
		public string ProfileUnityRelativePath => string.IsNullOrEmpty(Settings.Default.ProfileUnityRelativePath) ? @"Program Files\ProfileUnity" : Settings.Default.ProfileUnityRelativePath;
		/// <summary>
		/// Azure values are fixed here rather than read from settings: no endpoint suffix or
		/// protocol, 16 concurrent operations, and 1 MB initial and maximum transfer sizes.
		/// </summary>
		public string AzureEndpointSuffix => null;
		public string AzureEndpointProtocol => null;
		public int AzureMaximumConcurrency => 16;
		public int AzureInitialTransferSizeMb => 1;
		public int AzureMaximumTransferSizeMb => 1;
		public bool Silent => Settings.Default.Silent;
		public bool Shutdown => Settings.Default.Shutdown;
		public bool Restart => Settings.Default.Restart;
		/// <summary>
		///   This attempts to use the raw path if it is set, otherwise it tries
		///   the default, and then tries the alternate <see cref="ClientSubFolder" />
		/// </summary>
		/// <returns>
		///  <para> Unexpandable Path</para>
		/// </returns>
		public string DestinationPathCalculated
		{
			get
			{
				// Example: with DestinationPath empty and Program Files at C:\Program Files, the
				// base is C:\Program Files\ProfileUnity. If uninstall.exe exists there, the result
				// becomes C:\Program Files\ProfileUnity\Client.
				string destinationPath = string.IsNullOrEmpty(DestinationPathRaw) 
					? Path.Combine(_computerInfo.EnvironmentProgramFiles, ProfileUnitySubFolder) 
					: DestinationPathRaw;
				// This needs _fileManager, so the instance NinjectSetup builds with a null file
				// manager must not read this property. ClientSubFolder is a non-empty constant, so
				// only the file check decides.
				if (_fileManager.Exists(Path.Combine(destinationPath, UseClientSubfolderIdentifyingFile)) &&
				    !string.IsNullOrEmpty(ClientSubFolder))
				{
					destinationPath = Path.Combine(destinationPath, ClientSubFolder);
				}

				return destinationPath;
			}
		}

		public string LogLevel => Settings.Default.LogLevel;

		/// <summary>
		/// Decorates the log name with our naming convention and appends it
		/// to the Log Path (or value determined by <see cref="LogPath"/>, whichever is filled out.
		/// </summary>
		public string LogFileNameAndPathCalculated
		{
			get
			{
				// Now is read once, so the date and time parts of the generated name come from the
				// same instant.
				DateTime now = DateTime.Now;
				// Example: domain "AB-1" and user "x.y" give
				// logoff_AB1_xy_<yyyyMMdd>_<HHmmss>.log. Runs of non-alphanumeric characters are
				// stripped, so separators and punctuation never reach the file name.
				string logNameRaw = string.IsNullOrEmpty(LogName)
					? string.Format("logoff_{0}_{1}_{2}_{3}.log", Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", ""),
						Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", ""),
						now.ToString("yyyyMMdd"), now.ToString("HHmmss"))
					: LogName;
				// The check is case-sensitive, so a configured name ending in .LOG becomes
				// name.LOG.log.
				if (!logNameRaw.EndsWith(".log"))
				{
					logNameRaw += ".log";
				}

				// With LogPath empty the folder is <TEMP>\ProfileUnity. A configured LogPath is
				// trimmed of surrounding whitespace first.
				return Path.Combine(string.IsNullOrEmpty(LogPath)
					? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity")
					: LogPath.Trim(), logNameRaw);
			}
		}
		public string S3ServiceUrl => null;
		/// <summary>
		/// The S3 timeouts are passed on as raw strings, and they are empty unless configured.
		/// </summary>
		public string S3ReadWriteTimeoutMs => Settings.Default.S3ReadWriteTimeoutMs;
		public string S3TimeoutMs => Settings.Default.S3TimeoutMs;
		public string TemporaryPath
		{
			get
			{
				if (!string.IsNullOrEmpty(_tempPath))
				{
					return _tempPath;
				}

				// The native registry view is tried first, then the Wow6432Node view. The first
				// non-null value wins.
				object tmpPath =
					_registryManager.GetValue(@"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity", "TmpPath") ??
					_registryManager.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity", "TmpPath");
				_tempPath = tmpPath?.ToString();
				// A missing or blank registry value falls back to the TEMP environment variable,
				// or to an empty string if that is unset too.
				if (string.IsNullOrWhiteSpace(_tempPath))
				{
					_tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
				}
				return _tempPath;
			}
		}
		#endregion
	}
}
