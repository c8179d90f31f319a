/*
 * Enumerates the folder locations a filesystem setting can refer to, numbered 0 to 29 in
 * declaration order with every value written out. All but the final member carry an
 * EnumDescription Name; ApplicationData is 0, so it is what an unassigned field of this type
 * holds. Because the numbers are explicit, members can be added at the end without shifting the
 * existing ones.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum FilesystemFolderType
    {
        /// <summary>
        /// Changing any of these explicit numbers would change what a number already held for a
        /// member means.
        /// </summary>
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
        /// Custom is 28 and is the last member with an EnumDescription; SpecialFoldersHack follows
        /// at 29 with no attribute, so it has no Name string attached.
        /// </summary>
        [EnumDescription(Name = "Custom", Description = "")]
        Custom = 28,
        // Members the client code names (settled from its uses).
        SpecialFoldersHack = 29
    }
}
