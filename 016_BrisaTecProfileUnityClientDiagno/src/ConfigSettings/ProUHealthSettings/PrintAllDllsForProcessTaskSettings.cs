using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.ProUHealthSettings
{
    /// <summary>
    /// The PrintAllDllsForProcessTaskSettings section of the exe.config.
    /// </summary>
    public class PrintAllDllsForProcessTaskSettings : ConfigurationSection
    {
        public static PrintAllDllsForProcessTaskSettings Settings => (PrintAllDllsForProcessTaskSettings)ConfigurationManager.GetSection("PrintAllDllsForProcessTaskSettings");

        /// <summary>
        /// Both are required, so a config with nothing to exclude must still carry an Excluded
        /// attribute, even an empty one.
        /// </summary>
        [ConfigurationProperty("Processes", IsRequired = true)]
        public string Processes => (string)this["Processes"];

        [ConfigurationProperty("Excluded", IsRequired = true)]
        public string Excluded => (string)this["Excluded"];
    }
}
