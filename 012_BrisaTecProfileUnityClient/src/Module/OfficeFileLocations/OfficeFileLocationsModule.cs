/*
 * Points the user folders of Office applications at configured paths by writing per-user registry
 * values. Logon checks that at least one entry's filter passes, then ProcessLogon hands each entry
 * to the module error handler, which runs the per-entry overload. That overload checks the filter
 * again and turns the entry's version choice into a registry version string: the detected version
 * for the generic choice, a fixed string otherwise. SetOfficePath then creates the target
 * directory and, per folder type, writes the value under the key layout that the version string
 * selects. A version string that matches no branch writes nothing.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.OfficeOptions;
using Microsoft.Win32;
using ModuleType = BrisaTec.ProfileUnity.Client.Model.Module;

#endregion

namespace BrisaTec.ProfileUnity.Client.Module.OfficeFileLocations
{
	/// <summary>
	/// Configures end user file locations for Microsoft Office versions 95 through 2016.
	/// </summary>
	class OfficeFileLocationsModule : IOfficeFileLocationsModule
	{
		private readonly IFilterModule _filterModule;

		private readonly ILogManager _logManager;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		/// <summary>
		/// Every write below goes to HKEY_CURRENT_USER with the default registry view.
		/// </summary>
		private readonly IRegistryManager _regManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="OfficeFileLocationsModule" /> class.
		/// </summary>
		/// <param name="logManager">The log manager implementation.</param>
		/// <param name="filterModule">The filter processing implementation.</param>
		/// <param name="moduleErrorHandler">Module Error Handler.</param>
		/// <param name="regManager">Registry Manager.</param>
		public OfficeFileLocationsModule(ILogManager logManager, IFilterModule filterModule,
			IModuleErrorHandler moduleErrorHandler, IRegistryManager regManager)
		{
			_logManager = logManager;
			_filterModule = filterModule;
			_moduleErrorHandler = moduleErrorHandler;
			_regManager = regManager;
		}

		#region "Logon"

		/// <summary>
		/// Processes logging-on.
		/// </summary>
		/// <param name="fileLocationOption">The file location option.</param>
		public virtual void Logon(IList<OfficeFileLocation> fileLocationOption)
		{
			// An empty list, or one where no filter passes, does nothing, and not even the start
			// and end log lines are written.
			if (ShouldLogonBePerformed(fileLocationOption))
			{
				ProcessLogon(fileLocationOption);
			}
		}

		bool ShouldLogonBePerformed(IEnumerable<OfficeFileLocation> fileLocationOptions)
		{
			// Each filter is evaluated here and again per entry, so a passing filter runs twice.
			return fileLocationOptions.Any(x => _filterModule.Process(x.Filter));
		}

		[Log(Level = MessageLevel.Debug)]
		protected virtual void ProcessLogon(IList<OfficeFileLocation> fileLocationOptions)
		{
			// The start and end markers are written at info level, around the whole batch.
			_logManager.WriteInfo("IOfficeFileLocationsModule.ProcessLogon start");

			for (var c = 0; c < fileLocationOptions.Count; c++)
			{
				// Copying the element into a local declared inside the loop gives each lambda its
				// own captured entry instead of the shared counter c.
				OfficeFileLocation fileLocationOption = fileLocationOptions[c];

				// Each entry runs through Handle separately, tagged with the OfficeFileLocations
				// module type.
				_moduleErrorHandler.Handle(ModuleType.OfficeFileLocations, () => { ProcessLogon(fileLocationOption); });
			}

			_logManager.WriteInfo("IOfficeFileLocationsModule.ProcessLogon end");
		}

		[Log(Args = true)]
		protected virtual void ProcessLogon(OfficeFileLocation fileLocationOption)
		{
			// The outer Any only proves that one entry passes, so each entry is checked again
			// here, and entries that fail are skipped with a debug line.
			if (!_filterModule.Process(fileLocationOption.Filter))
			{
				_logManager.WriteDebug("Filter == false, will not process");
				return;
			}

			_logManager.WriteDebug(fileLocationOption);

			// The version is detected for every entry, even when the entry names a fixed version
			// and msVer is only logged.
			var msVer = OfficeVersion.GetOfficeVersion();

			_logManager.WriteDebug("Office Version: " + msVer);

			// A Version value not listed here matches no case, so no directory is created and no
			// registry value is written.
			switch (fileLocationOption.Version)
			{
				// The generic choice uses whatever GetOfficeVersion returned; if that string
				// matches none of SetOfficePath's branches, only the directory is created.
				case OfficeVersionType.Office:
					SetOfficePath(msVer, fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office95:
					// 7.0 leads to its own key layouts in SetOfficePath, for example
					// Software\Microsoft\Word\7.0 instead of
					// Software\Microsoft\Office\<version>\Word.
					SetOfficePath("7.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office97:
					SetOfficePath("8.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office2000:
					SetOfficePath("9.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.OfficeXp:
					SetOfficePath("10.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office2003:
					SetOfficePath("11.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office2007:
					SetOfficePath("12.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office2010:
					SetOfficePath("14.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office2013:
					SetOfficePath("15.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
				case OfficeVersionType.Office2016:
					SetOfficePath("16.0", fileLocationOption.Folder, fileLocationOption.Path);
					break;
			}
		}

		/// <summary>
		/// msVer is compared for equality against distinct strings, so at most one version branch
		/// matches within each folder case, and an unmatched msVer leaves the registry unchanged.
		/// </summary>
		void SetOfficePath(string msVer, OfficeFolderType folder, string path)
		{
			// The directory is created before any registry write, for every folder type and
			// version, so it exists even when no branch below matches msVer.
			if (!Directory.Exists(path))
			{
				// CreateDirectory also creates missing parent folders; if it throws, no registry
				// value is written for this entry.
				Directory.CreateDirectory(path);
			}

			// Within a case, the value name stays the same across versions while the key is built
			// per version; a folder type not listed here writes nothing.
			switch (folder)
			{
				case OfficeFolderType.WordSaveFolder:
					_logManager.WriteDebug("Type: WordSaveFolder");
					// For 7.0, Word settings sit directly under Software\Microsoft\Word\7.0.
					if (msVer == "7.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Word\7.0\Options",
							"DOC-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					// 8.0 already nests the application under Office\8.0, the same layout as later
					// versions, but written out literally.
					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Word\Options",
							"DOC-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					// For 9.0 through 16.0 the key is built by concatenation; for example, msVer
					// 16.0 gives HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Word\Options.
					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Word\Options",
							"DOC-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				// This case and the next three Word cases repeat the WordSaveFolder version split
				// and differ only in the value name they write.
				case OfficeFolderType.WordClipArtFolder:
					_logManager.WriteDebug("Type: WordClipArtFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Word\7.0\Options",
							"PICTURE-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Word\Options",
							"PICTURE-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Word\Options",
							"PICTURE-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				case OfficeFolderType.WordToolsFolder:
					_logManager.WriteDebug("Type: WordToolsFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Word\7.0\Options",
							"TOOLS-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Word\Options",
							"TOOLS-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Word\Options",
							"TOOLS-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				case OfficeFolderType.WordAutoRecoveryFolder:
					_logManager.WriteDebug("Type: WordAutoRecoveryFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Word\7.0\Options",
							"AUTOSAVE-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Word\Options",
							"AUTOSAVE-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Word\Options",
							"AUTOSAVE-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				case OfficeFolderType.WordStartupFolder:
					_logManager.WriteDebug("Type: WordStartupFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Word\7.0\Options",
							"STARTUP-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Word\Options",
							"STARTUP-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Word\Options",
							"STARTUP-PATH", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				// For 7.0 and 8.0 the value goes under a Microsoft Excel subkey, while 9.0 and
				// later use Excel\Options with the same DefaultPath name.
				case OfficeFolderType.ExcelSaveFolder:
					_logManager.WriteDebug("Type: ExcelSaveFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Excel\7.0\Microsoft Excel",
							"DefaultPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Excel\Microsoft Excel",
							"DefaultPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Excel\Options",
							"DefaultPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				// Uses the same keys as ExcelSaveFolder, with AltStartup as the value name.
				case OfficeFolderType.ExcelAlternateStartupFolder:
					_logManager.WriteDebug("Type: ExcelAlternateStartupFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Excel\7.0\Microsoft Excel",
							"AltStartup", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Excel\Microsoft Excel",
							"AltStartup", path, RegistryValueKind.String, RegistryView.Default);
					}

					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Excel\Options",
							"AltStartup", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				// 7.0 and 8.0 write the path as the unnamed default value (empty name) of a
				// Default subkey, while 9.0 and later write a value named Default under
				// RecentFolderList.
				case OfficeFolderType.PowerPointSaveFolder:
					_logManager.WriteDebug("Type: PowerPointSaveFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\PowerPoint\7.0\Recent Folder List\Default", "",
							path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\PowerPoint\Recent Folder List\Default", "", path,
							RegistryValueKind.String, RegistryView.Default);
					}

					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\PowerPoint\RecentFolderList",
							"Default", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				case OfficeFolderType.AccessSaveFolder:
					_logManager.WriteDebug("Type: AccessSaveFolder");
					// There is no 7.0 or 8.0 branch here, so for those versions only the directory
					// is created.
					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Access\Settings",
							"Default Database Directory", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				// Each version has its own literal key: 9.0 and 10.0 use keys outside the Office
				// tree, and 11.0 onward sit under Office\<version>\Visio\Application; 7.0 and 8.0
				// write nothing.
				case OfficeFolderType.VisioSaveFolder:
					_logManager.WriteDebug("Type: VisioSaveFolder");
					if (msVer == "9.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Visio\Visio 2000\application",
							"DrawingsPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "10.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Visio\application",
							"DrawingsPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "11.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\11.0\Visio\Application",
							"DrawingsPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "12.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\12.0\Visio\Application",
							"DrawingsPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "14.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Visio\Application",
							"DrawingsPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "15.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Visio\Application",
							"DrawingsPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "16.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Visio\Application",
							"DrawingsPath", path, RegistryValueKind.String, RegistryView.Default);
					}

					break;
				case OfficeFolderType.PublisherPublicationsFolder:
					_logManager.WriteDebug("Type: PublisherPublicationsFolder");
					// These values start at 11.0 and are written as ExpandString, so a reference
					// such as %USERPROFILE% in path is stored as written and can be expanded when
					// it is read.
					if ((msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") || (msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Publisher\Preferences",
							"Doc_Path", path, RegistryValueKind.ExpandString, RegistryView.Default);
					}

					break;
				case OfficeFolderType.PublisherPicturesFolder:
					_logManager.WriteDebug("Type: PublisherPicturesFolder");
					// Uses the same versions, key and value kind as the publications folder, with
					// Picture_path as the value name.
					if ((msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") || (msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Publisher\Preferences",
							"Picture_path", path, RegistryValueKind.ExpandString, RegistryView.Default);
					}

					break;
				case OfficeFolderType.OfficeTemplatesFolder:
					_logManager.WriteDebug("Type: OfficeTemplatesFolder");
					// 7.0 uses a Microsoft Office\95 key and 8.0 a Common\FileNew key, and both
					// set the unnamed default value.
					if (msVer == "7.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Office\95\FileNew\LocalTemplates", "", path,
							RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Common\FileNew\LocalTemplates", "", path,
							RegistryValueKind.String, RegistryView.Default);
					}

					// 9.0 through 14.0 share a single UserTemplates value under Common\General,
					// stored as a plain String.
					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0"))
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Common\General",
							"UserTemplates", path, RegistryValueKind.String, RegistryView.Default);
					}

					// 15.0 and 16.0 get no shared value; instead, the same path is written as
					// PersonalTemplates to four application keys in turn, as ExpandString.
					if ((msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Word\options",
							"PersonalTemplates", path, RegistryValueKind.ExpandString, RegistryView.Default);
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Excel\options",
							"PersonalTemplates", path, RegistryValueKind.ExpandString, RegistryView.Default);
						_regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\PowerPoint\options",
							"PersonalTemplates", path, RegistryValueKind.ExpandString, RegistryView.Default);
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Publisher\Preferences",
							"PersonalTemplates", path, RegistryValueKind.ExpandString, RegistryView.Default);
					}

					break;
				case OfficeFolderType.OfficeSharedTemplatesFolder:
					_logManager.WriteDebug("Type: OfficeSharedTemplatesFolder");
					if (msVer == "7.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Office\95\FileNew\SharedTemplates", "", path,
							RegistryValueKind.String, RegistryView.Default);
					}

					if (msVer == "8.0")
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\8.0\Common\FileNew\SharedTemplates", "", path,
							RegistryValueKind.String, RegistryView.Default);
					}

					// Unlike the personal templates for 9.0 to 14.0, SharedTemplates is written as
					// ExpandString for every version from 9.0 on.
					if ((msVer == "9.0") || (msVer == "10.0") || (msVer == "11.0") || (msVer == "12.0") || (msVer == "14.0") ||
						(msVer == "15.0") || (msVer == "16.0"))
					{
						_regManager.SetValue(
							@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + msVer + @"\Common\General",
							"SharedTemplates", path, RegistryValueKind.ExpandString, RegistryView.Default);
					}

					break;
			}
		}

		#endregion
	}
}
