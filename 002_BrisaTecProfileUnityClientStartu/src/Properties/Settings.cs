using BrisaTec.ProfileUnity.Client.Framework.Misc;

namespace BrisaTec.ProfileUnity.Client.Startup.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Under Mono the exe.config's userSettings (the section 014's MSI custom action writes) are
        /// read here; Mono hands a setting without user.config over with an empty serialized value,
        /// or its default.
        /// </summary>
        public Settings()
        {
            ExeConfigUserSettings.Read(this, "userSettings/BrisaTec.ProfileUnity.Client.Startup.Settings", emptyIsUnset: true);
        }
    }
}
