using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.MiscSettings
{
    /// <summary>
    /// The PrintCmdOutputTaskSettings section of the exe.config.
    /// </summary>
    public class PrintCmdOutputTaskSettings : ConfigurationSection
    {
        public static PrintCmdOutputTaskSettings Settings => (PrintCmdOutputTaskSettings)ConfigurationManager.GetSection("PrintCmdOutputTaskSettings");

        /// <summary>
        /// One raw string for all commands. Required, so a missing attribute makes loading the
        /// section throw.
        /// </summary>
        [ConfigurationProperty("Commands", IsRequired = true)]
        public string Commands => (string)this["Commands"];
    }
}
