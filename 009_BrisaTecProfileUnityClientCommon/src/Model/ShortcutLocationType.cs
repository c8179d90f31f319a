/*
 * Enumerates places a shortcut can be put, numbered 0 to 10, each with an EnumDescription Name
 * label. The per-user locations come first and the all-users locations follow.
 */
using System.ComponentModel;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ShortcutLocationType
    /// </summary>
    public enum ShortcutLocationType
    {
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
        UserQuickLaunchBar = 6,

        [EnumDescription(Name = "User Links", Description = "")]
        UserLinks = 7,

        [EnumDescription(Name = "User Network Places", Description = "")]
        UserNetworkPlaces = 8,

        /// <summary>
        /// Values 0 to 8 carry a "User" label and 9 and 10 an "All Users" label. In this numbering,
        /// any value of 9 or more is therefore in the all-users group, for example
        /// AllUsersStartMenu at 10.
        /// </summary>
        [EnumDescription(Name = "All Users Desktop", Description = "")]
        AllUsersDesktop = 9,

        [EnumDescription(Name = "All Users Start Menu", Description = "")]
        AllUsersStartMenu = 10
    }
}
