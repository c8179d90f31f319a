/*
 * Selects one of three start menu styles, numbered 0 to 2; the default 0 is the one-column style,
 * whose EnumDescription Name leaves out the column count.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum DesktopStartMenuStyleType
    {
        [EnumDescription(Name = "Windows XP")]
        WindowsXpOneColumn = 0,

        [EnumDescription(Name = "Windows XP Two Columns")]
        WindowsXpTwoColumn = 1,

        [EnumDescription(Name = "Windows 7")]
        Windows7 = 2
    }
}
