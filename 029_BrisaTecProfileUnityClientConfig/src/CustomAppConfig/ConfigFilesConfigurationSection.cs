using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Configure.CustomAppConfig
{
    /// <summary>
    /// The ConfigFilesSection of the .exe.config: the config files whose log level and path are
    /// set, each an &lt;add File="..." Type="..." UserType="..." SetLogLevel="..." SetLogPath="..."
    /// LogLevel="..." LogPath="..." /&gt; under &lt;ConfigFiles&gt;.
    /// </summary>
    public class ConfigFilesConfigurationSection : ConfigurationSection
    {
        public static ConfigFilesConfigurationSection GetConfig()
        {
            return (ConfigFilesConfigurationSection)ConfigurationManager.GetSection("ConfigFilesSection");
        }

        [ConfigurationProperty("ConfigFiles")]
        public ConfigFileCollection ConfigFiles => (ConfigFileCollection)this["ConfigFiles"];
    }

    public class ConfigFileCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ConfigFile();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ConfigFile)element).File;
        }
    }
}
