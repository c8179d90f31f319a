/*
 * Whether playback happens after or before the desktop loads; AfterDesktopLoads is 0, so it is the
 * default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum FlexAppPlaybackType
    {
        [EnumDescription(Name = "After Desktop Loads", Description = "")]
        AfterDesktopLoads = 0,
        [EnumDescription(Name = "Before Desktop Loads", Description = "")]
        BeforeDesktopLoads = 1
    }
}
