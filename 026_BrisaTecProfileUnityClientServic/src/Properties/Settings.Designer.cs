namespace BrisaTec.ProfileUnity.Client.Service.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Debug")]
        public string LogLevel
        {
            get
            {
                return ((string)(this["LogLevel"]));
            }
            set
            {
                this["LogLevel"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogPath
        {
            get
            {
                return ((string)(this["LogPath"]));
            }
            set
            {
                this["LogPath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogName
        {
            get
            {
                return ((string)(this["LogName"]));
            }
            set
            {
                this["LogName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Program Files\\ProfileUnity")]
        public string ProfileUnityRelativePath
        {
            get
            {
                return ((string)(this["ProfileUnityRelativePath"]));
            }
            set
            {
                this["ProfileUnityRelativePath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string S3ReadWriteTimeoutMs
        {
            get
            {
                return ((string)(this["S3ReadWriteTimeoutMs"]));
            }
            set
            {
                this["S3ReadWriteTimeoutMs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string S3TimeoutMs
        {
            get
            {
                return ((string)(this["S3TimeoutMs"]));
            }
            set
            {
                this["S3TimeoutMs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int DelayClientExeMs
        {
            get
            {
                return ((int)(this["DelayClientExeMs"]));
            }
            set
            {
                this["DelayClientExeMs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6000")]
        public int IniWaitInMs
        {
            get
            {
                return ((int)(this["IniWaitInMs"]));
            }
            set
            {
                this["IniWaitInMs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        public int IniMaxWaits
        {
            get
            {
                return ((int)(this["IniMaxWaits"]));
            }
            set
            {
                this["IniMaxWaits"] = value;
            }
        }
    }
}
