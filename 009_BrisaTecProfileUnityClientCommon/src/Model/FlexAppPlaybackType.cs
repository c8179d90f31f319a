/*
 * Sets whether playback happens after (0, the default) or before (1) the desktop loads.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum FlexAppPlaybackType
    {
        [EnumDescription(Name = "After Desktop Loads", Description = "")]
        AfterDesktopLoads = 0,

        [EnumDescription(Name = "Before Desktop Loads", Description = "")]
        BeforeDesktopLoads = 1
    }
}
