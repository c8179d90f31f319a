using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.DesktopHealthSettings
{
    /// <summary>
    /// The CreateRandomFileTaskSettings section of the exe.config.
    /// </summary>
    public class CreateRandomFileTaskSettings : ConfigurationSection
    {
        /// <summary>
        /// GetSection returns null when the section is absent, so callers of Settings must handle
        /// null.
        /// </summary>
        public static CreateRandomFileTaskSettings Settings => (CreateRandomFileTaskSettings)ConfigurationManager.GetSection("CreateRandomFileTaskSettings");

        /// <summary>
        /// A missing attribute throws when the section loads. A non-integer value fails conversion.
        /// </summary>
        [ConfigurationProperty("FileSizeInMb", IsRequired = true)]
        public int FileSizeInMb => (int)this["FileSizeInMb"];
    }
}
