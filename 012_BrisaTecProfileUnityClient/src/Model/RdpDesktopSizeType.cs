/*
 * RDP window size choices: five fixed resolutions, then two relative ones, numbered 0 to 6 by
 * position.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpDesktopSizeType
    {
        [EnumDescription(Name = "640 x 480", Description = "")]
        D640X480 = 0,
        [EnumDescription(Name = "800 x 600", Description = "")]
        D800X600 = 1,
        [EnumDescription(Name = "1024 x 768", Description = "")]
        D1024X768 = 2,
        [EnumDescription(Name = "1280 x 1024", Description = "")]
        D1280X1024 = 3,
        [EnumDescription(Name = "1600 x 1200", Description = "")]
        D1600X1200 = 4,
        /// <summary>
        /// D80Percent (5) and FullScreen (6) give sizes relative to the screen rather than a fixed
        /// number of pixels.
        /// </summary>
        [EnumDescription(Name = "80% of Screen", Description = "")]
        D80Percent = 5,
        [EnumDescription(Name = "Full Screen", Description = "")]
        FullScreen = 6
    }
}
