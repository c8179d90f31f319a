/*
 * Per-user shell locations where an RDP item can be placed, from the desktop and favorites to
 * Start menu groups, Send To and the Quick Launch bar.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpLocationType
    {
        /// <summary>
        /// UserDesktop is 0, so it is the location a default-initialized field holds; the other
        /// members follow from 1 to 6.
        /// </summary>
        [EnumDescription(Name = "User Desktop", Description = "")]
        UserDesktop = 0,
        [EnumDescription(Name = "User Favorites", Description = "")]
        UserFavorites = 1,
        [EnumDescription(Name = "User Start Menu", Description = "")]
        UserStartMenu = 2,
        [EnumDescription(Name = "User Programs Group", Description = "")]
        UserProgramsGroup = 3,
        [EnumDescription(Name = "User Startup Group", Description = "")]
        UserStartupGroup = 4,
        [EnumDescription(Name = "User Send To", Description = "")]
        UserSendTo = 5,
        [EnumDescription(Name = "User Quick Launch Bar", Description = "")]
        UserQuickLaunchBar = 6
    }
}
