using System.Configuration;

namespace BrivoTra.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono's settings provider gives user-scoped settings their defaults over the exe.config's
        /// userSettings values while no user.config exists, so a setting still at its default takes
        /// the exe.config's value here. (007's ExeConfigUserSettings does the same for the parts
        /// that reference it; this program references no other part.)
        /// </summary>
        public Settings()
        {
            SettingsLoaded += (sender, e) =>
            {
                var section = ConfigurationManager.GetSection("userSettings/" + GetType().FullName) as ClientSettingsSection;
                foreach (SettingElement setting in section?.Settings ?? new SettingElementCollection())
                {
                    var value = PropertyValues[setting.Name];
                    if (value != null && Equals(value.SerializedValue, value.Property.DefaultValue))
                    {
                        value.SerializedValue = setting.Value.ValueXml.InnerText;
                    }
                }
            };
        }
    }
}
