using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.FlexAppSettings
{
    /// <summary>
    /// The FlexAppMatchingPairsSettings section of the exe.config.
    /// </summary>
    public class FlexAppMatchingPairsSettings : ConfigurationSection
    {
        /// <summary>
        /// Null when exe.config has no section of this name; casting null still succeeds.
        /// </summary>
        public static FlexAppMatchingPairsSettings Settings => (FlexAppMatchingPairsSettings)ConfigurationManager.GetSection("FlexAppMatchingPairsSettings");

        /// <summary>
        /// Required means present, so an empty string still passes.
        /// </summary>
        [ConfigurationProperty("SearchTerms", IsRequired = true)]
        public string SearchTerms => (string)this["SearchTerms"];
    }
}
