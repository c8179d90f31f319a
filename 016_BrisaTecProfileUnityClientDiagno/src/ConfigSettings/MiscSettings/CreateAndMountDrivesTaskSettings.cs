using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.MiscSettings
{
    /// <summary>
    /// The CreateAndMountDrivesTaskSettings section of the exe.config.
    /// </summary>
    public class CreateAndMountDrivesTaskSettings : ConfigurationSection
    {
        public static CreateAndMountDrivesTaskSettings Settings => (CreateAndMountDrivesTaskSettings)ConfigurationManager.GetSection("CreateAndMountDrivesTaskSettings");

        /// <summary>
        /// All three attributes are required; the section fails to load if any is absent.
        /// </summary>
        [ConfigurationProperty("MountDrive", IsRequired = true)]
        public string MountDrive => (string)this["MountDrive"];

        [ConfigurationProperty("PortabilityPath", IsRequired = true)]
        public string PortabilityPath => (string)this["PortabilityPath"];

        /// <summary>
        /// VHDSize must parse as an int, or loading the section throws.
        /// </summary>
        [ConfigurationProperty("VHDSize", IsRequired = true)]
        public int VHDSize => (int)this["VHDSize"];
    }
}
