using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Configure.CustomAppConfig
{
    /// <summary>
    /// One listed config file. An empty LogLevel or LogPath takes the command line's value.
    /// </summary>
    public class ConfigFile : ConfigurationElement
    {
        [ConfigurationProperty("File", IsRequired = true, IsKey = true)]
        public string File => (string)this["File"];

        /// <summary>A ConfigFileType name.</summary>
        [ConfigurationProperty("Type", IsRequired = true)]
        public string Type => (string)this["Type"];

        /// <summary>Whose log the file writes, e.g. "User"; its path is set when it matches SetLogPathForUserType.</summary>
        [ConfigurationProperty("UserType", DefaultValue = "")]
        public string UserType => (string)this["UserType"];

        [ConfigurationProperty("SetLogPath", DefaultValue = false)]
        public bool SetLogPath => (bool)this["SetLogPath"];

        [ConfigurationProperty("SetLogLevel", DefaultValue = false)]
        public bool SetLogLevel => (bool)this["SetLogLevel"];

        [ConfigurationProperty("LogPath", DefaultValue = "")]
        public string LogPath => (string)this["LogPath"];

        [ConfigurationProperty("LogLevel", DefaultValue = "")]
        public string LogLevel => (string)this["LogLevel"];
    }
}
