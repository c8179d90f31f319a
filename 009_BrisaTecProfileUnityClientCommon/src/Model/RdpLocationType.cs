/*
 * Lists per-user folder locations used for RDP files, numbered 0 to 6 without gaps.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represting the different kinds of rules for the location of files and custom paths in RDP sessions
    /// </summary>
    public enum RdpLocationType
    {
        /// <summary>
        /// UserDesktop is 0, so an unset field selects the user's desktop.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "User Desktop", Description = "")]
        UserDesktop = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "User Favorites", Description = "")]
        UserFavorites = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "User Start Menu", Description = "")]
        UserStartMenu = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "User Programs Group", Description = "")]
        UserProgramsGroup = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "User Startup Group", Description = "")]
        UserStartupGroup = 4,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "User Send To", Description = "")]
        UserSendTo = 5,

        /// <summary>
        /// UserQuickLaunchBar is last at 6. A location appended after it would take 7 without
        /// renumbering stored values.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "User Quick Launch Bar", Description = "")]
        UserQuickLaunchBar = 6
    }
}
