/*
 * Carries fonts installed during a session over to later sessions. At logoff it diffs the font
 * directory against the file-name list saved at logon. It matches the new files to font registry
 * values whose data ends with their names, copies those files into a staging folder under the user
 * profile, and records each name=data pair in an ini section. At logon it first saves the current
 * file list under a per-session registry key, then copies staged files back and rewrites the ini
 * pairs under the Windows fonts key. Each pass runs for machine and user fonts according to two
 * flags, is skipped when the stored session id is "0", and runs inside the module error handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Module.Ini;

namespace BrisaTec.ProfileUnity.Client.Module.Fonts
{
	internal class FontsModule : IFontsModule
	{
		private const string UserFontsDirectory = @"%LocalAppData%\Microsoft\Windows\Fonts";
		/// <summary>
		/// This user staging folder sits inside the machine staging folder, %userprofile%\fonts.
		/// </summary>
		private const string UserFontsStagingDirectory = @"%userprofile%\fonts\user";
		private const string UserWindowsFontsKey = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
		private const string UserProfileUnityValueName = "UserFonts";

		private const string MachineFontsDirectory = @"%windir%\fonts";
		private const string MachineFontsStagingDirectory = @"%userprofile%\fonts";
		private const string MachineWindowsFontsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
		private const string MachineProfileUnityValueName = "Fonts";

		/// <summary>
		/// The trailing backslash lets GetSessionName append a subkey, for example
		/// ...\Portability\sid#2.
		/// </summary>
		private const string ProfileUnityPortabilityKey = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity\Portability\";
		private const string FontsIniFileName = "Fonts.ini";
		private const string FontsIniSection = "Description";

		private readonly IIniParser _iniParser;
		private readonly ILogManager _logManager;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IRegistryManager _registryManager;
		private readonly ISettingsManager _settingsManager;

		public FontsModule(
			IIniParser iniParser,
			ILogManager logManager,
			IModuleErrorHandler moduleErrorHandler,
			IRegistryManager registryManager,
			ISettingsManager settingsManager)
		{
			_iniParser = iniParser;
			_logManager = logManager;
			_moduleErrorHandler = moduleErrorHandler;
			_registryManager = registryManager;
			_settingsManager = settingsManager;
		}

		public virtual void Logon(bool retainUserInstalledFonts, bool retainSystemInstalledFonts)
		{
			if (ShouldLogonBePerformed(retainUserInstalledFonts, retainSystemInstalledFonts))
			{
				_moduleErrorHandler.Handle(Model.Module.Fonts, () => ProcessLogon(retainUserInstalledFonts, retainSystemInstalledFonts));
			}
		}

		public virtual void Logoff(bool retainUserInstalledFonts, bool retainSystemInstalledFonts)
		{
			if (ShouldLogoffBePerformed(retainUserInstalledFonts, retainSystemInstalledFonts))
			{
				_moduleErrorHandler.Handle(Model.Module.Fonts, () => ProcessLogoff(retainUserInstalledFonts, retainSystemInstalledFonts));
			}
		}

		/// <summary>
		/// Returns false when the stored session id is "0". Any other value, including null,
		/// proceeds whenever at least one flag is set.
		/// </summary>
		private bool ShouldLogonBePerformed(bool retainUserInstalledFonts, bool retainSystemInstalledFonts)
		{
			var sessionId = GetSessionId();

			if (sessionId == "0")
			{
				return false;
			}

			return retainUserInstalledFonts || retainSystemInstalledFonts;
		}

		private bool ShouldLogoffBePerformed(bool retainUserInstalledFonts, bool retainSystemInstalledFonts)
		{
			var sessionId = GetSessionId();

			if (sessionId == "0")
			{
				return false;
			}

			return retainUserInstalledFonts || retainSystemInstalledFonts;
		}

		[Log(Level = MessageLevel.Info)]
		protected virtual void ProcessLogon(bool retainUserInstalledFonts, bool retainSystemInstalledFonts)
		{
			// Machine fonts run before user fonts.
			if (retainSystemInstalledFonts)
			{
				_logManager.WriteDebug("machine level fonts");
				ProcessLogon(MachineFontsDirectory, MachineFontsStagingDirectory, FontsIniFileName, FontsIniSection,
							 ProfileUnityPortabilityKey, MachineProfileUnityValueName, MachineWindowsFontsKey);
			}
			else
			{
				_logManager.WriteDebug("retainSystemInstalledFonts == false, skipping machine level fonts");
			}

			if (retainUserInstalledFonts)
			{
				_logManager.WriteDebug("user level fonts");
				ProcessLogon(UserFontsDirectory, UserFontsStagingDirectory, FontsIniFileName, FontsIniSection,
							 ProfileUnityPortabilityKey, UserProfileUnityValueName, UserWindowsFontsKey);
			}
			else
			{
				_logManager.WriteDebug("retainUserInstalledFonts == false, skipping user level fonts");
			}
		}

		[Log(Level = MessageLevel.Info)]
		protected virtual void ProcessLogoff(bool retainUserInstalledFonts, bool retainSystemInstalledFonts)
		{
			// This order matters at logoff: the machine pass recursively deletes
			// %userprofile%\fonts, which contains the user staging folder, so the user pass must
			// run afterwards to rebuild it.
			if (retainSystemInstalledFonts)
			{
				_logManager.WriteDebug("machine level fonts");
				ProcessLogoff(MachineFontsDirectory, MachineFontsStagingDirectory, FontsIniFileName, FontsIniSection,
							  ProfileUnityPortabilityKey, MachineProfileUnityValueName, MachineWindowsFontsKey);
			}
			else
			{
				_logManager.WriteDebug("retainSystemInstalledFonts == false, skipping machine level fonts");
			}

			if (retainUserInstalledFonts)
			{
				_logManager.WriteDebug("user level fonts");
				ProcessLogoff(UserFontsDirectory, UserFontsStagingDirectory, FontsIniFileName, FontsIniSection,
							  ProfileUnityPortabilityKey, UserProfileUnityValueName, UserWindowsFontsKey);
			}
			else
			{
				_logManager.WriteDebug("retainUserInstalledFonts == false, skipping user level fonts");
			}
		}

		[Log(Args = true)]
		protected virtual void ProcessLogon(string fontsDirectory, string stagingDirectory, string fontsIniFileName, string fontIniSection, 
											string profileUnityPortabilityKey, string profileUnityValueName, string windowsFontsKey)
		{
			fontsDirectory = Environment.ExpandEnvironmentVariables(fontsDirectory);
			stagingDirectory = Environment.ExpandEnvironmentVariables(stagingDirectory);
			var fontIniFile = Path.Combine(stagingDirectory, fontsIniFileName);
			// The per-session suffix keeps the logon snapshot of one session apart from that of
			// another.
			profileUnityPortabilityKey += GetSessionName();

			if (!Directory.Exists(fontsDirectory))
			{
				_logManager.WriteWarning($"fontsDirectory '{fontsDirectory}' does not exist, done");
				return;
			}

			// save off installed fonts
			var fontFileNamesNow = GetFileNames(fontsDirectory);
			_logManager.WriteDebug($"fontFileNamesNow : {string.Join("|", fontFileNamesNow)}");
			// The snapshot is taken before staged fonts are copied back. Restored fonts are
			// therefore absent from it, count as new again at logoff and are re-staged, which
			// keeps them persisting across sessions. It is saved even when there is nothing to
			// restore.
			SaveFontsToReg(fontFileNamesNow, profileUnityPortabilityKey, profileUnityValueName);

			// check for ini file
			if (!File.Exists(fontIniFile))
			{
				_logManager.WriteWarning($"fontIniFile '{fontIniFile}' does not exist, done");
				return;
			}

			// check for portability folder
			if (!Directory.Exists(stagingDirectory))
			{
				_logManager.WriteWarning($"stagingDirectory '{stagingDirectory}' does not exist, done");
				return;
			}

			_logManager.WriteDebug("copying files to staging");

			// Only top-level files are listed, so the machine pass does not pick up files in the
			// nested user staging folder.
			var stagingFiles = Directory.GetFiles(stagingDirectory);

			foreach (var stagingFile in stagingFiles)
			{
				string source = stagingFile;
				// Swaps the staging prefix for the font directory, for example
				// %userprofile%\fonts\x.ttf becomes %windir%\fonts\x.ttf.
				string target = stagingFile.Replace(stagingDirectory, fontsDirectory);

				_logManager.WriteDebug($"   copying {source} to {target}");

				try
				{
					File.Copy(source, target, true);
				}
				catch (Exception ex)
				{
					_logManager.WriteWarning($"An error has been caught while copying Fonts: {ex.Message}");
					// The first failed copy ends the whole pass, so no registry entries are
					// restored for this scope.
					return; // this font file might be in use.
				}
			}
            
			_logManager.WriteDebug("reading font ini data");

			var iniDatas = _iniParser.ReadSection(fontIniFile, fontIniSection);

			_logManager.WriteDebug($"iniDatas         : ");
			iniDatas.ToList().ForEach(x => _logManager.WriteDebug($"   {x}"));

			_logManager.WriteDebug("???");

			// Builds an empty list of an anonymous type so that later Add calls can use the same
			// shape.
			var fontRegDatas = new[] { new { data = "", name = "" } }.ToList();
			fontRegDatas.Clear();

			foreach (var x in iniDatas)
			{
				// Each entry is expected as name=data. For "My Font (TrueType)=my.ttf", the name
				// is "My Font (TrueType)" and the data is "my.ttf"; only the first two pieces are
				// used.
				var y = x.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
				var z = y[0];
				var z2 = y[1];
				fontRegDatas.Add(new { data = z2, name = z });
			}

			_logManager.WriteDebug($"fontRegDatas         : ");
			fontRegDatas.ForEach(x => _logManager.WriteDebug($"   {x.name} {x.data}"));

			_logManager.WriteDebug("restoring reg entries from ini file");

			foreach (var iniData in fontRegDatas)
			{
                _logManager.WriteDebug($"   writing {iniData.name} | {iniData.data}");
                // Entries are written as REG_SZ, overwriting any value of the same name.
                _registryManager.SetValue(windowsFontsKey, iniData.name, iniData.data, RegistryValueKind.String);
			}
		}

		[Log(Args = true)]
		protected virtual void ProcessLogoff(string fontsDirectory, string stagingDirectory, string fontsIniFileName, string fontIniSection, 
											 string profileUnityPortabilityKey, string profileUnityValueName, string windowsFontsKey)
		{
			fontsDirectory = Environment.ExpandEnvironmentVariables(fontsDirectory);
			stagingDirectory = Environment.ExpandEnvironmentVariables(stagingDirectory);
			var fontIniFile = Path.Combine(stagingDirectory, fontsIniFileName);
			profileUnityPortabilityKey += GetSessionName();
			
			if (!Directory.Exists(fontsDirectory))
			{
				_logManager.WriteWarning($"fontsDirectory '{fontsDirectory}' does not exist, done");
				return;
			}

			// get installed fonts from logon
			var fontFileNamesAtLogon = LoadFontsFromReg(profileUnityPortabilityKey, profileUnityValueName);

			// get installed fonts at logoff
			var fontFileNamesNow = GetFileNames(fontsDirectory);

			// calc diff
			var netNewFontFileNames = fontFileNamesNow.Except(fontFileNamesAtLogon).ToList();

			_logManager.WriteDebug($"fontFileNamesAtLogon : {string.Join("|", fontFileNamesAtLogon)}");
			_logManager.WriteDebug($"fontFileNamesNow     : {string.Join("|", fontFileNamesNow)}");
			_logManager.WriteDebug($"netNewFontFileNames  : {string.Join("|", netNewFontFileNames)}");
			
			_logManager.WriteDebug("retrieving font files");

			var fontFiles = Directory.GetFiles(fontsDirectory);
			var netNewFontFiles = new List<string>();

			foreach (var fontFile in fontFiles)
			{
				foreach (var netNewFontFileName in netNewFontFileNames)
				{
					// Full paths are matched by their ending against each new bare file name.
					if (fontFile.EndsWith(netNewFontFileName))
					{
						netNewFontFiles.Add(fontFile);
					}
				}
			}

			_logManager.WriteDebug($"netNewFontFiles      : {string.Join("|", netNewFontFiles)}");

			_logManager.WriteDebug("retrieving font registry data");

			var fontRegDatas = new[] { new { data = "", name = "" } }.ToList();
			var fontRegValueNames = _registryManager.GetValueNames(windowsFontsKey);
			fontRegDatas.Clear();

			// Snapshot of every value under the Windows fonts key, as name/data pairs.
			foreach (var fontRegValueName in fontRegValueNames)
			{
				var data = _registryManager.GetValue(windowsFontsKey, fontRegValueName);
				fontRegDatas.Add(new {data = data, name = fontRegValueName});
			}

			_logManager.WriteDebug($"fontRegDatas         : ");
			fontRegDatas.ForEach(x => _logManager.WriteDebug($"   {x.name} {x.data}"));

			var netNewFonts = new[] { new { data = "", name = "", fileName = "", file = "" } }.ToList();
			netNewFonts.Clear();

			// One file can pair with several registry values, each adding its own entry.
			foreach (var netNewFontFile in netNewFontFiles)
			{
				var fileName = Path.GetFileName(netNewFontFile);

				foreach (var fontRegData in fontRegDatas)
				{
					// The value's data (the font's path) names the new file.
					if (fontRegData.data.EndsWith(fileName))
					{
						// data is the full file path, name the file name, file the value's data.
						netNewFonts.Add(new { data = netNewFontFile, name = fileName, fileName = fontRegData.name, file = fontRegData.data });
					}
				}
			}

			_logManager.WriteDebug($"netNewFonts          : ");
			netNewFonts.ForEach(x => _logManager.WriteDebug($"   {x.fileName} {x.name} {x.data} {x.file}"));

			// delete staging directory
			if (Directory.Exists(stagingDirectory))
			{
				// Wiping is safe because restored fonts always reappear in netNewFonts, as noted
				// at logon.
				Directory.Delete(stagingDirectory, true);
			}

			// create staging directory
			Directory.CreateDirectory(stagingDirectory);

			_logManager.WriteDebug("writing font ini data, copying files");

			// write ini data and copy files
			foreach (var netNewFont in netNewFonts)
			{
				string source = netNewFont.file;
                // The source is the registry data path; the target swaps the font directory prefix
                // for the staging folder.
                string target = netNewFont.file.Replace(fontsDirectory, stagingDirectory);

				_logManager.WriteDebug($"   copying {source} to {target}");

                File.Copy(source, target);

				_logManager.WriteDebug($"   writing ini {netNewFont.fileName} | {netNewFont.file}");

                // Writes the registry value name and its data as one ini key/value pair, which the
                // next logon reads back and splits on '='.
                _iniParser.Write(fontIniFile, netNewFont.fileName, netNewFont.file, fontIniSection);
            }
		}

		[Log(Args = true)]
		protected virtual List<string> GetFileNames(string directory)
		{
			// Returns bare file names from the top level of the directory only, with no
			// subfolders.
			return Directory.GetFiles(Environment.ExpandEnvironmentVariables(directory)).Select(Path.GetFileName).ToList();
		}

		[Log(Args = true)]
		protected virtual void SaveFontsToReg(List<string> fileNames, string key, string valueName)
		{
			// Pipe-joined, for example ["a.ttf","b.ttf"] becomes "a.ttf|b.ttf". An empty list
			// becomes an empty string, which LoadFontsFromReg reads back as an empty list.
			var payload = string.Join("|", fileNames);
			_registryManager.SetValue(key, valueName, payload, RegistryValueKind.String);
		}

		[Log(Args = true)]
		protected virtual List<string> LoadFontsFromReg(string key, string valueName)
		{
			var value = _registryManager.GetValue(key, valueName);

			if (string.IsNullOrEmpty(value))
			{
				return new List<string>();
			}

			return value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		private string GetSessionId()
		{
			string sessionId;
			// The session id is read from an HKCU key named after the current script name from
			// settings.
			var registryKey = $@"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity\{_settingsManager.ScriptName}";
			sessionId = _registryManager.GetValue(registryKey, "SessionID");

			return sessionId;
		}

		private string GetSessionName()
		{
			var sessionId = GetSessionId();

			// For example, a session id of "2" gives "sid#2".
			return $"sid#{sessionId}";
		}
	}
}
