/*
 * Reads the global settings block from configuration text and copies its boolean flags into the
 * shared environment settings. SetGlobalSettings takes the first non-empty token-replaced
 * configuration. It finds the $scriptstart_global header and the $scriptstart_global_field line,
 * then reads quoted field names and the quoted values from the line that begins with the header's
 * group id. Names and values are paired by position, matching Boolean properties are set on an
 * EnvironmentSettingsDL, and the mapper copies that object onto _settings. SetGlobalSettingsFile
 * checks that the file exists before passing its path on.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
	internal partial class GlobalSettings : IGlobalSettings
	{
		private readonly ISettingsManager _settingsManager;
		private readonly ICloudFileSystemReadOnly _fileSystem;
		private readonly ILogManager _logManager;
		private readonly IConfigManager _configManager;
		/// <summary>
		/// Target of the final _mapper.Map call, so parsed flags reach the rest of the program
		/// through this object.
		/// </summary>
		private EnvironmentSettingsBL _settings;

		public GlobalSettings(ILogManager logManager, ISettingsManager settingsManager, ICloudFileSystemReadOnly fileSystem, IMapper mapper, IConfigManager configManager)
		{
			_logManager = logManager;
			_settingsManager = settingsManager;
			_fileSystem = fileSystem;
			_mapper = mapper;
			_configManager = configManager;
		}

		public void SetGlobalSettings(string iniPath = null)
		{
			try
			{
				// Only null falls back to the settings manager's Ini path; an empty string is used
				// as given, because ?? replaces null alone.
				var path = iniPath ?? _settingsManager.Ini; 

				var configurationList = _configManager.GetConfigurations(path);
				var mergedConfigurations = string.Empty;
				foreach (var conf in configurationList)
				{
					// Once mergedConfigurations holds non-empty text, later configurations leave
					// it unchanged, so contents "A" then "B" yield "A".
					mergedConfigurations = mergedConfigurations == string.Empty ? conf.FileContentsWithTokensReplaced : mergedConfigurations;
				}

				// split into lines and extract $scriptstart_global line
				var globalLines = new List<string>();
				var allLines = new List<string>();
				using (var sr = new System.IO.StringReader(mergedConfigurations))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						allLines.Add(line);
						if (line.StartsWith("$scriptstart_global")) { globalLines.Add(line); }
					}
				}

				var scriptStartName = string.Empty;
				var scriptStartFields = string.Empty;

				// The header must be followed by a space or '=', which keeps
				// $scriptstart_global_field lines out of this set even though they stay in
				// globalLines.
				var matchingScripts = globalLines.Where(x => x.StartsWith("$scriptstart_global ") || x.StartsWith("$scriptstart_global="));
				try
				{
					scriptStartName = matchingScripts.First();
					scriptStartFields = globalLines.First(x => x.StartsWith("$scriptstart_global_field"));
				}
				catch (ArgumentNullException ex)
				{
					_logManager.WriteError("$scriptstart_global not found. " + ex.InnerException);
					throw;
				}

				var count = matchingScripts.Count();
				// Duplicate headers are tolerated: a count other than one only logs a warning, and
				// the first match is used.
				if (count != 1) _logManager.WriteWarning("Incorrect $scriptstart_global count: " + count + ". First instance being used.");

				var groupIdString = string.Empty;
				try
				{
					// Takes everything after the header and its space or '=' separator, for example
					// "$scriptstart_global g1" and "$scriptstart_global=g1" both give "g1".
					groupIdString = scriptStartName.Substring("$scriptstart_global".Length).TrimStart(' ', '=').Trim();
				}
				catch (ArgumentNullException ex)
				{
					_logManager.WriteError("$scriptstart_global no matching values found. " + ex.InnerException);
					throw;
				}

				// The quotes stay inside each match, so values are trimmed of their own quote type
				// only: "a'b" gives a'b.
				var r = new Regex(@"(""[^""]*"")|('[^']*')");  // get everything in double-quotes or single-quotes
				var fieldNames = r.Matches(scriptStartFields).Cast<Match>().Select(x => x.Value.StartsWith("\"") ? x.Value.Trim('\"') : x.Value.Trim('\''));
				// The first line starting with the group id supplies the values; each
				// quoted value is matched to a field name by position.
				var groupString = allLines.First(x => x.StartsWith(groupIdString));
				var fieldValues = r.Matches(groupString).Cast<Match>().Select(x => x.Value.StartsWith("\"") ? x.Value.Trim('\"') : x.Value.Trim('\'')).ToArray();

				var fieldValueCount = fieldValues.Count();

				var settingsResult = new List<KeyValuePair<string, string>>();
				int i = 0;
				var globalSettings = new EnvironmentSettingsDL();

				foreach (var name in fieldNames)
				{
					// Names and values are paired by index; extra names get null and extra values
					// are dropped, so names A,B,C with the single value "1" give A=1, B=null,
					// C=null.
					var fieldPair = fieldValueCount > i
					? new KeyValuePair<string, string>(name, fieldValues[i])
					: new KeyValuePair<string, string>(name, null);

					settingsResult.Add(fieldPair);

					// check if type is bool
					PropertyInfo property = globalSettings.GetType().GetProperty(name);
					// Only boolean properties are set; a name with no matching property is
					// skipped.
					if (property != null && property.PropertyType == typeof(Boolean))
					{
						string fieldValue = fieldPair.Value ?? string.Empty;
						bool outValue = false;
						// A flag is true only for "1" or a case-insensitive "true"; "yes", "0",
						// null or unparsable text all give false.
						bool value = (fieldValue != "") && (fieldValue == "1" || Boolean.TryParse(fieldValue.ToLower(), out outValue) && outValue);
						property.SetValue(globalSettings, Convert.ChangeType(value, property.PropertyType), null);
					}

					i++;
				}

				_mapper.Map(globalSettings, _settings);
			}
			catch (Exception ex)
			{
				// Every failure, including the errors rethrown above, ends here as a warning and
				// the method returns normally; when the failure comes before the map, _settings is
				// left unchanged.
				_logManager.WriteWarning("error in GlobalSettings.SetGlobalSettings " + ex.GetType().Name + " " + ex.Message);
			}
		}

		internal void SetGlobalSettingsFile(string iniPath)
		{
			// A blank path or a file missing from the cloud file system is not treated as an
			// error: it is logged at debug level and nothing is loaded.
			if (string.IsNullOrWhiteSpace(iniPath) || !_fileSystem.File.Exists(iniPath))
			{
				_logManager.WriteDebug("no ini file name and path provided via settings, command line, or registry.");
				return;
			}

			var iniContents = _fileSystem.File.ReadAllText(iniPath);
			// The path is passed on, and SetGlobalSettings hands it to GetConfigurations.
			SetGlobalSettings(iniPath);
		}
	}

	/// <summary>
	/// Exposes only SetGlobalSettings; SetGlobalSettingsFile is internal to the class and cannot be
	/// reached through this interface.
	/// </summary>
	interface IGlobalSettings
	{
		void SetGlobalSettings(string iniPath = null);
	}
}
