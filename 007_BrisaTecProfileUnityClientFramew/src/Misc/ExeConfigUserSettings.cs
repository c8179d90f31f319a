using System.Configuration;

namespace BrisaTec.ProfileUnity.Client.Framework.Misc
{
    /// <summary>
    /// Mono's settings provider gives user-scoped settings their defaults over the exe.config's
    /// userSettings values while no user.config exists, so a setting still at its default takes
    /// the exe.config's value here once the settings are loaded.
    /// </summary>
    public static class ExeConfigUserSettings
    {
        /// <param name="emptyIsUnset">Also take the exe.config's value for a setting Mono hands over with an empty serialized value.</param>
        public static void Read(ApplicationSettingsBase settings, string sectionName, bool emptyIsUnset = false)
        {
            settings.SettingsLoaded += (sender, e) =>
            {
                var section = ConfigurationManager.GetSection(sectionName) as ClientSettingsSection;
                foreach (SettingElement setting in section?.Settings ?? new SettingElementCollection())
                {
                    var value = settings.PropertyValues[setting.Name];
                    if (value != null && ((emptyIsUnset && string.IsNullOrEmpty(value.SerializedValue as string)) || Equals(value.SerializedValue, value.Property.DefaultValue)))
                    {
                        value.SerializedValue = setting.Value.ValueXml.InnerText;
                    }
                }
            };
        }
    }
}
