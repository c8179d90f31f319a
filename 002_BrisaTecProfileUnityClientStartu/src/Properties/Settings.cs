using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Startup.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono's settings provider gives user-scoped settings their defaults over the exe.config's
        /// userSettings values while no user.config exists, so a setting still at its default takes
        /// the exe.config's value here (the section 014's MSI custom action writes). Mono hands such a
        /// setting over with an empty serialized value, or its default.
        /// </summary>
        public Settings()
        {
            SettingsLoaded += (sender, e) =>
            {
                var section = System.Configuration.ConfigurationManager.GetSection("userSettings/BrisaTec.ProfileUnity.Client.Startup.Settings") as ClientSettingsSection;
                foreach (SettingElement setting in section?.Settings ?? new SettingElementCollection())
                {
                    var value = PropertyValues[setting.Name];
                    if (value != null && (string.IsNullOrEmpty(value.SerializedValue as string) || Equals(value.SerializedValue, value.Property.DefaultValue)))
                    {
                        value.SerializedValue = setting.Value.ValueXml.InnerText;
                    }
                }
            };
        }
    }
}
