using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.MiscSettings
{
    /// <summary>
    /// The TracertLogOnTaskSettings section of the exe.config.
    /// </summary>
    public class TracertLogOnTaskSettings : ConfigurationSection
    {
        /// <summary>
        /// Null when the section is missing from exe.config.
        /// </summary>
        public static TracertLogOnTaskSettings Settings => (TracertLogOnTaskSettings)ConfigurationManager.GetSection("TracertLogOnTaskSettings");

        /// <summary>
        /// All three are required integers; a section lacking any of them throws when first read.
        /// </summary>
        [ConfigurationProperty("MaxHops", IsRequired = true)]
        public int MaxHops => (int)this["MaxHops"];

        [ConfigurationProperty("Timeout", IsRequired = true)]
        public int Timeout => (int)this["Timeout"];

        [ConfigurationProperty("HopThreshold", IsRequired = true)]
        public int HopThreshold => (int)this["HopThreshold"];
    }
}
