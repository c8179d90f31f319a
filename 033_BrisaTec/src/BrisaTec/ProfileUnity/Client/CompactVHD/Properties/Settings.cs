using BrisaTec.ProfileUnity.Client.Framework.Misc;

namespace BrisaTec.ProfileUnity.Client.CompactVHD.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Under Mono the exe.config's userSettings (the SMTPPass that /SetSMTPPass stores) are read
        /// here (see ExeConfigUserSettings).
        /// </summary>
        public Settings()
        {
            ExeConfigUserSettings.Read(this, "userSettings/" + GetType().FullName);
        }
    }
}
