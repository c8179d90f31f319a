/*
 * Choices for what the Windows key opens, with display names; StartMenu is 0 and so the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum DesktopStartMenuWinKeyBehaviorType
    {
        [EnumDescription(Name = "Start Menu")]
        StartMenu = 0,
        [EnumDescription(Name = "Windows 8 Metro")]
        Windows8Metro = 1
    }
}
