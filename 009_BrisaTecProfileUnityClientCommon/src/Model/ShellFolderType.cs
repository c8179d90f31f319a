/*
 * Enumerates shell folder kinds, numbered 0 to 25 without gaps, each with an EnumDescription whose
 * Name is a spaced, readable label. The list ends with Custom.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ShellFolderType
    /// </summary>
    public enum ShellFolderType
    {
        /// <summary>
        /// Values run from StartMenu = 0 to Custom = 25, so a stored integer outside 0 to 25
        /// matches no member. 0 is both StartMenu and the type's default value, so an unset field
        /// reads as StartMenu.
        /// </summary>
        [EnumDescription(Name = "Start Menu", Description = "")]
        StartMenu = 0,

        [EnumDescription(Name = "Program Group", Description = "")]
        ProgramGroup = 1,

        [EnumDescription(Name = "Startup Group", Description = "")]
        StartupGroup = 2,

        [EnumDescription(Name = "Desktop", Description = "")]
        Desktop = 3,

        [EnumDescription(Name = "Favorites", Description = "")]
        Favorites = 4,

        [EnumDescription(Name = "My Documents", Description = "")]
        MyDocuments = 5,

        [EnumDescription(Name = "My Pictures", Description = "")]
        MyPictures = 6,

        [EnumDescription(Name = "Cookies", Description = "")]
        Cookies = 7,

        [EnumDescription(Name = "History", Description = "")]
        History = 8,

        [EnumDescription(Name = "Recent", Description = "")]
        Recent = 9,

        /// <summary>
        /// The label "Temporary Internet Files" has spaces and the identifier does not, so
        /// ToString() and the Name text differ for this member, as they do for most multi-word
        /// members here.
        /// </summary>
        [EnumDescription(Name = "Temporary Internet Files", Description = "")]
        TemporaryInternetFiles = 10,

        [EnumDescription(Name = "Send To", Description = "")]
        SendTo = 11,

        [EnumDescription(Name = "My Music", Description = "")]
        MyMusic = 12,

        [EnumDescription(Name = "My Videos", Description = "")]
        MyVideos = 13,

        [EnumDescription(Name = "Application Data", Description = "")]
        ApplicationData = 14,

        [EnumDescription(Name = "Local Application Data", Description = "")]
        LocalApplicationData = 15,

        [EnumDescription(Name = "Downloads", Description = "")]
        Downloads = 16,

        [EnumDescription(Name = "NetHood", Description = "")]
        NetHood = 17,

        [EnumDescription(Name = "PrintHood", Description = "")]
        PrintHood = 18,

        [EnumDescription(Name = "Templates", Description = "")]
        Templates = 19,

        [EnumDescription(Name = "Links", Description = "")]
        Links = 20,

        [EnumDescription(Name = "Contacts", Description = "")]
        Contacts = 21,

        [EnumDescription(Name = "Searches", Description = "")]
        Searches = 22,

        [EnumDescription(Name = "Roaming Tiles", Description = "")]
        RoamingTiles = 23,

        [EnumDescription(Name = "Libraries", Description = "")]
        Libraries = 24,

        /// <summary>
        /// Custom sits last at 25 and does not name a single fixed folder as the members above it
        /// do. Because every value is written out, adding a member elsewhere does not renumber
        /// Custom, but reusing 25 would clash with it.
        /// </summary>
        [EnumDescription(Name = "Custom", Description = "")]
        Custom = 25
    }
}
