using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.MiscSettings
{
    /// <summary>
    /// The RollUpProULogsTaskSettings section of the exe.config.
    /// </summary>
    public class RollUpProULogsTaskSettings : ConfigurationSection
    {
        public static RollUpProULogsTaskSettings Settings => (RollUpProULogsTaskSettings)ConfigurationManager.GetSection("RollUpProULogsTaskSettings");

        /// <summary>
        /// Required integer. A missing or non-numeric value makes loading the section throw a
        /// configuration error.
        /// </summary>
        [ConfigurationProperty("HoursOld", IsRequired = true)]
        public int HoursOld => (int)this["HoursOld"];
    }
}
