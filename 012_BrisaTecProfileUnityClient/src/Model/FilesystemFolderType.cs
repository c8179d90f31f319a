/*
 * Names the well-known shell and profile folders as 29 explicitly numbered values, 0 to 28, each
 * with a display name from EnumDescription. Every member carries its own number, so moving a
 * declaration changes no value. A new member needs the next free number, 29, to keep the range
 * contiguous. ApplicationData is 0, so it is the type's default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum FilesystemFolderType
    {
        [EnumDescription(Name = "Application Data", Description = "")]
        ApplicationData = 0,
        [EnumDescription(Name = "Cookies", Description = "")]
        Cookies = 1,
        [EnumDescription(Name = "Desktop", Description = "")]
        Desktop = 2,
        [EnumDescription(Name = "Favorites", Description = "")]
        Favorites = 3,
        [EnumDescription(Name = "History", Description = "")]
        History = 4,
        [EnumDescription(Name = "My Documents", Description = "")]
        MyDocuments = 5,
        [EnumDescription(Name = "Program Group", Description = "")]
        ProgramGroup = 6,
        [EnumDescription(Name = "Recent", Description = "")]
        Recent = 7,
        [EnumDescription(Name = "Send To", Description = "")]
        SendTo = 8,
        [EnumDescription(Name = "Start Menu", Description = "")]
        StartMenu = 9,
        [EnumDescription(Name = "Startup Group", Description = "")]
        StartupGroup = 10,
        [EnumDescription(Name = "User Profile", Description = "")]
        UserProfile = 11,
        /// <summary>
        /// LocalApplicationData sits at 12, after UserProfile, not next to ApplicationData at 0, so
        /// the numbers follow no grouping by folder kind.
        /// </summary>
        [EnumDescription(Name = "Local Application Data", Description = "")]
        LocalApplicationData = 12,
        [EnumDescription(Name = "Program Files", Description = "")]
        ProgramFiles = 13,
        [EnumDescription(Name = "System Drive", Description = "")]
        SystemDrive = 14,
        [EnumDescription(Name = "System Root", Description = "")]
        SystemRoot = 15,
        [EnumDescription(Name = "My Music", Description = "")]
        MyMusic = 16,
        [EnumDescription(Name = "My Pictures", Description = "")]
        MyPictures = 17,
        [EnumDescription(Name = "My Video", Description = "")]
        MyVideo = 18,
        /// <summary>
        /// The numbering runs on through 19 to 27 with no gaps, so every integer from 0 to 28 maps
        /// to a named folder.
        /// </summary>
        [EnumDescription(Name = "Temporary Internet Files", Description = "")]
        TemporaryInternetFiles = 19,
        [EnumDescription(Name = "NetHood", Description = "")]
        NetHood = 20,
        [EnumDescription(Name = "PrintHood", Description = "")]
        PrintHood = 21,
        [EnumDescription(Name = "Templates", Description = "")]
        Templates = 22,
        [EnumDescription(Name = "Links", Description = "")]
        Links = 23,
        [EnumDescription(Name = "Contacts", Description = "")]
        Contacts = 24,
        [EnumDescription(Name = "Searches", Description = "")]
        Searches = 25,
        [EnumDescription(Name = "Roaming Tiles", Description = "")]
        RoamingTiles = 26,
        [EnumDescription(Name = "Libraries", Description = "")]
        Libraries = 27,
        /// <summary>
        /// Custom is the last member, at 28, and the only one whose label names no particular
        /// folder.
        /// </summary>
        [EnumDescription(Name = "Custom", Description = "")]
        Custom = 28
    }
}
