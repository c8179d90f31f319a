/*
 * Chooses what the Windows key opens; StartMenu is 0 and so is the default, while Windows8Metro is
 * 1.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum DesktopStartMenuWinKeyBehaviorType
    {
        [EnumDescription(Name = "Start Menu")]
        StartMenu = 0,

        [EnumDescription(Name = "Windows 8 Metro")]
        Windows8Metro = 1
    }
}
