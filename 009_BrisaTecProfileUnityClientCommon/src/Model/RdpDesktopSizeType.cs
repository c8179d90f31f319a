/*
 * Lists RDP desktop size choices: fixed resolutions from 640 x 480 at 0 up to 1600 x 1200 at 4,
 * then a percentage at 5 and full screen at 6.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represting the different kinds of rules for the desktop size of  RDP sessions
    /// </summary>
    public enum RdpDesktopSizeType
    {
        /// <summary>
        /// The fixed sizes grow with their value from 0 to 4, so a larger number within that range
        /// means a larger resolution.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "640 x 480", Description = "")]
        D640X480 = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "800 x 600", Description = "")]
        D800X600 = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "1024 x 768", Description = "")]
        D1024X768 = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "1280 x 1024", Description = "")]
        D1280X1024 = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "1600 x 1200", Description = "")]
        D1600X1200 = 4,

        /// <summary>
        /// D80Percent is marked Obsolete, so code referring to it gets a compiler warning. Its
        /// value 5 stays taken, and casting 5 to this type still yields this member.
        /// </summary>
        [Obsolete("Any use of this is now handled as full screen")]
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "80% of Screen", Description = "")]
        D80Percent = 5,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Full Screen", Description = "")]
        FullScreen = 6
    }
}
