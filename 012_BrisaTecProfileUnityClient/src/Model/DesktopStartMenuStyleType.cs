/*
 * Start menu layouts with display names whose text differs from the member names, as
 * WindowsXpOneColumn shows "Windows XP"; WindowsXpOneColumn, at 0, is the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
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
