using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.TokenCache.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default => defaultInstance;

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Info")]
		public string LogLevel
		{
			get { return (string)this["LogLevel"]; }
			set { this["LogLevel"] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string LogPath
		{
			get { return (string)this["LogPath"]; }
			set { this["LogPath"] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string LogName
		{
			get { return (string)this["LogName"]; }
			set { this["LogName"] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Program Files\\ProfileUnity")]
		public string ProfileUnityRelativePath
		{
			get { return (string)this["ProfileUnityRelativePath"]; }
			set { this["ProfileUnityRelativePath"] = value; }
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string RegPath
		{
			get { return (string)this["RegPath"]; }
			set { this["RegPath"] = value; }
		}
	}
}
