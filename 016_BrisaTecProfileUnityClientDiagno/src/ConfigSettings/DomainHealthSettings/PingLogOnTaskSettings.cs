using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.DomainHealthSettings
{
    /// <summary>
    /// The PingLogOnTaskSettings section of the exe.config.
    /// </summary>
    public class PingLogOnTaskSettings : ConfigurationSection
    {
        public static PingLogOnTaskSettings Settings => (PingLogOnTaskSettings)ConfigurationManager.GetSection("PingLogOnTaskSettings");

        /// <summary>
        /// Required, so a section without Threshold fails to load. Read as long, so values beyond
        /// Int32 range are accepted.
        /// </summary>
        [ConfigurationProperty("Threshold", IsRequired = true)]
        public long Threshold => (long)this["Threshold"];
    }
}
