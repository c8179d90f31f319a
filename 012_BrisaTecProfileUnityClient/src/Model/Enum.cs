/*
 * Defines the option sets the client model picks from: shell folders, shortcut places and kinds,
 * pin targets, window styles, system events, ThinApp actions, trigger points and the modules they
 * run, alias fields and formats, script kinds and timing, virtual disk kinds and wallpaper styles.
 * Every member carries an EnumDescription attribute with a display Name and a Description. The
 * Description is empty in every enum except the script timing one. Underlying values start at 0
 * and rise by one unless written out, except TriggerPointType, which starts at 1. SystemEventFlag
 * is the only bit-flag set.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using System;

namespace BrisaTec.ProfileUnity.Client.Model
{
    /// <summary>
    /// Shell folder targets numbered by position from StartMenu = 0, so Libraries is 24 and Custom
    /// is 25; inserting a member in the middle would shift every later number, which matters
    /// wherever these values are kept or compared as integers.
    /// </summary>
    public enum ShellFolderType
    {
        [EnumDescription(Name = "Start Menu", Description = "")]
        StartMenu = 0,
        [EnumDescription(Name = "Program Group", Description = "")]
        ProgramGroup,
        [EnumDescription(Name = "Startup Group", Description = "")]
        StartupGroup,
        [EnumDescription(Name = "Desktop", Description = "")]
        Desktop,
        [EnumDescription(Name = "Favorites", Description = "")]
        Favorites,
        [EnumDescription(Name = "My Documents", Description = "")]
        MyDocuments,
        [EnumDescription(Name = "My Pictures", Description = "")]
        MyPictures,
        [EnumDescription(Name = "Cookies", Description = "")]
        Cookies,
        [EnumDescription(Name = "History", Description = "")]
        History,
        [EnumDescription(Name = "Recent", Description = "")]
        Recent,
        [EnumDescription(Name = "Temporary Internet Files", Description = "")]
        TemporaryInternetFiles,
        [EnumDescription(Name = "Send To", Description = "")]
        SendTo,
        [EnumDescription(Name = "My Music", Description = "")]
        MyMusic,
        [EnumDescription(Name = "My Videos", Description = "")]
        MyVideos,
        [EnumDescription(Name = "Application Data", Description = "")]
        ApplicationData,
        [EnumDescription(Name = "Local Application Data", Description = "")]
        LocalApplicationData,
        [EnumDescription(Name = "Downloads", Description = "")]
        Downloads,
        [EnumDescription(Name = "NetHood", Description = "")]
        NetHood,
        [EnumDescription(Name = "PrintHood", Description = "")]
        PrintHood,
        [EnumDescription(Name = "Templates", Description = "")]
        Templates,
        [EnumDescription(Name = "Links", Description = "")]
        Links,
        [EnumDescription(Name = "Contacts", Description = "")]
        Contacts,
        [EnumDescription(Name = "Searches", Description = "")]
        Searches,
        [EnumDescription(Name = "Roaming Tiles", Description = "")]
        RoamingTiles,
        [EnumDescription(Name = "Libraries", Description = "")]
        Libraries,
        [EnumDescription(Name = "Custom", Description = "")]
        Custom
    }

    /// <summary>
    /// Shortcut destinations numbered 0 to 10; the nine per-user places come first (UserDesktop 0
    /// through UserNetworkPlaces 8), then the two all-users places, AllUsersDesktop 9 and
    /// AllUsersStartMenu 10.
    /// </summary>
    public enum ShortcutLocationType
    {
        [EnumDescription(Name = "User Desktop", Description = "")]
        UserDesktop = 0,
        [EnumDescription(Name = "User Favorites", Description = "")]
        UserFavorites,
        [EnumDescription(Name = "User Start Menu", Description = "")]
        UserStartMenu,
        [EnumDescription(Name = "User Programs Group", Description = "")]
        UserProgramsGroup,
        [EnumDescription(Name = "User Startup Group", Description = "")]
        UserStartupGroup,
        [EnumDescription(Name = "User Send To", Description = "")]
        UserSendTo,
        [EnumDescription(Name = "User Quick Launch Bar", Description = "")]
        UserQuickLaunchBar,
        [EnumDescription(Name = "User Links", Description = "")]
        UserLinks,
        [EnumDescription(Name = "User Network Places", Description = "")]
        UserNetworkPlaces,
        /// <summary>
        /// The all-users members follow every per-user member by position, so a per-user place
        /// inserted above would renumber both of them.
        /// </summary>
        [EnumDescription(Name = "All Users Desktop", Description = "")]
        AllUsersDesktop,
        [EnumDescription(Name = "All Users Start Menu", Description = "")]
        AllUsersStartMenu
    }

    /// <summary>
    /// Pin targets with every value written out, 0 to 2, so reordering the lines leaves the numbers
    /// unchanged; StartMenu is the default value.
    /// </summary>
    public enum ShortcutPinnedItemLocationType
    {
        [EnumDescription(Name = "Start Menu", Description = "")]
        StartMenu = 0,
        [EnumDescription(Name = "Taskbar", Description = "")]
        Taskbar = 1,
        [EnumDescription(Name = "Quick Access", Description = "")]
        QuickAccess = 2
    }

    /// <summary>
    /// Kinds of shortcut; default(ShortcutType) is ShellShortcut (0), and PinnedItem gets 2 from
    /// its position.
    /// </summary>
    public enum ShortcutType
    {
        [EnumDescription(Name = "Shell Shortcut", Description = "")]
        ShellShortcut = 0,
        [EnumDescription(Name = "Web Link", Description = "")]
        WebLink,
        [EnumDescription(Name = "Pinned item", Description = "")]
        PinnedItem
    }

    /// <summary>
    /// Window state for a shortcut; Normal is 0 and so the default, then Maximized 1 and Minimized
    /// 2.
    /// </summary>
    public enum ShortcutWindowStyleType
    {
        [EnumDescription(Name = "Normal", Description = "")]
        Normal = 0,
        [EnumDescription(Name = "Maximized", Description = "")]
        Maximized,
        [EnumDescription(Name = "Minimized", Description = "")]
        Minimized
    }

    /// <summary>
    /// Marked Flags so values can be OR-ed: LogonLogoff | TriggerPoints gives 3, which has no name
    /// of its own. All is 0, the value with no bits set, so (value &amp; All) != 0 is never true
    /// and HasFlag(All) is always true.
    /// </summary>
    [Flags]
    public enum SystemEventFlag
    {
        [EnumDescription(Name = "All", Description = "")]
        All = 0,
        [EnumDescription(Name = "Logon / Logoff", Description = "")]
        LogonLogoff = 1,
        [EnumDescription(Name = "Trigger Points", Description = "")]
        TriggerPoints = 2
    }

    /// <summary>
    /// Action for a ThinApp entry; Network (0) is the default. The identifiers are shorter than
    /// their display names, for example Network shows as Run from Network.
    /// </summary>
    public enum ThinAppActionType
    {
        [EnumDescription(Name = "Run from Network", Description = "")]
        Network = 0,
        [EnumDescription(Name = "Run from Local Cache", Description = "")]
        LocalCache,
        [EnumDescription(Name = "Remove", Description = "")]
        Remove
    }

    /// <summary>
    /// Modules a trigger point can run, numbered 0 to 39 by position: PrivilegeElevation 0,
    /// FlexAppDia 2, Registry 25, FlexAppOnes 39. Only the first value is written out, so inserting
    /// a member renumbers all that follow it.
    /// </summary>
    public enum TriggerPointModuleType
    {
        [EnumDescription(Name = "PrivilegeElevation", Description = "")]
        PrivilegeElevation = 0,
        [EnumDescription(Name = "FlexAppUia", Description = "")]
        FlexAppUia,
        [EnumDescription(Name = "FlexAppDia", Description = "")]
        FlexAppDia,
        [EnumDescription(Name = "VirtualDisks", Description = "")]
        VirtualDisks,
        [EnumDescription(Name = "PortabilitySave", Description = "")]
        PortabilitySave,
        [EnumDescription(Name = "PortabilityRestore", Description = "")]
        PortabilityRestore,
        [EnumDescription(Name = "ProfileCleanup", Description = "")]
        ProfileCleanup,
        [EnumDescription(Name = "UserDefinedAliases", Description = "")]
        UserDefinedAliases,
        [EnumDescription(Name = "UserDefinedScripts", Description = "")]
        UserDefinedScripts,
        [EnumDescription(Name = "ApplicationLauncher", Description = "")]
        ApplicationLauncher,
        [EnumDescription(Name = "DriveMapping", Description = "")]
        DriveMapping,
        [EnumDescription(Name = "EnvironmentVariables", Description = "")]
        EnvironmentVariables,
        [EnumDescription(Name = "FolderRedirection", Description = "")]
        FolderRedirection,
        [EnumDescription(Name = "IniFiles", Description = "")]
        IniFiles,
        [EnumDescription(Name = "InternetExplorer", Description = "")]
        InternetExplorer,
        [EnumDescription(Name = "InternetProxy", Description = "")]
        InternetProxy,
        [EnumDescription(Name = "Inventory", Description = "")]
        Inventory,
        [EnumDescription(Name = "MapiProfiles", Description = "")]
        MapiProfiles,
        [EnumDescription(Name = "MessageBoxes", Description = "")]
        MessageBoxes,
        [EnumDescription(Name = "OfficeFileLocations", Description = "")]
        OfficeFileLocations,
        [EnumDescription(Name = "OfficeOptions", Description = "")]
        OfficeOptions,
        [EnumDescription(Name = "Outlook", Description = "")]
        Outlook,
        [EnumDescription(Name = "Path", Description = "")]
        Path,
        [EnumDescription(Name = "Printers", Description = "")]
        Printers,
        [EnumDescription(Name = "RdpClient", Description = "")]
        RdpClient,
        [EnumDescription(Name = "Registry", Description = "")]
        Registry,
        [EnumDescription(Name = "Shortcuts", Description = "")]
        Shortcuts,
        [EnumDescription(Name = "ThinApp", Description = "")]
        ThinApp,
        [EnumDescription(Name = "TimeSync", Description = "")]
        TimeSync,
        [EnumDescription(Name = "WindowsOptions", Description = "")]
        WindowsOptions,
        [EnumDescription(Name = "TriggerPoints", Description = "")]
        TriggerPoints,
        [EnumDescription(Name = "AppRestrictions", Description = "")]
        AppRestrictions,
        [EnumDescription(Name = "FileAssociations", Description = "")]
        FileAssociations,
        [EnumDescription(Name = "AdministrativeTemplates", Description = "")]
        AdministrativeTemplates,
        [EnumDescription(Name = "PrinterInstalls", Description = "")]
        PrinterInstalls,
        /// <summary>
        /// From here to the end the display names differ from the identifiers (AppstreamApps shows
        /// as Appstream Apps, RegistryRedirects as Registry Redirection); every earlier member
        /// repeats its identifier exactly.
        /// </summary>
        [EnumDescription(Name = "Appstream Apps", Description = "")]
        AppstreamApps,
        [EnumDescription(Name = "App-V Apps", Description = "")]
        AppVApps,
        [EnumDescription(Name = "MSIX Apps", Description = "")]
        MSIXApps,
        [EnumDescription(Name = "Registry Redirection", Description = "")]
        RegistryRedirects,
        [EnumDescription(Name = "FlexApp Ones", Description = "")]
        FlexAppOnes
    }

    /// <summary>
    /// Events that fire a trigger point, each value written out from ConsoleConnect = 1 to
    /// PostLogin = 21. No member is 0, so default(TriggerPointType) and an unset field hold 0,
    /// which matches no name and fails Enum.IsDefined.
    /// </summary>
    public enum TriggerPointType
    {
        [EnumDescription(Name = "ConsoleConnect", Description = "")]
        ConsoleConnect = 1,
        [EnumDescription(Name = "ConsoleDisconnect", Description = "")]
        ConsoleDisconnect = 2,
        [EnumDescription(Name = "RemoteConnect", Description = "")]
        RemoteConnect = 3,
        [EnumDescription(Name = "RemoteDisconnect", Description = "")]
        RemoteDisconnect = 4,
        [EnumDescription(Name = "SessionLogon", Description = "")]
        SessionLogon = 5,
        [EnumDescription(Name = "SessionLogoff", Description = "")]
        SessionLogoff = 6,
        [EnumDescription(Name = "SessionLock", Description = "")]
        SessionLock = 7,
        [EnumDescription(Name = "SessionUnlock", Description = "")]
        SessionUnlock = 8,
        [EnumDescription(Name = "SessionRemoteControl", Description = "")]
        SessionRemoteControl = 9,
        [EnumDescription(Name = "Interval", Description = "")]
        Interval = 10,
        [EnumDescription(Name = "IcaConnect", Description = "")]
        IcaConnect = 11,
        [EnumDescription(Name = "IcaDisconnect", Description = "")]
        IcaDisconnect = 12,
        [EnumDescription(Name = "IpAddressChange", Description = "")]
        IpAddressChange = 13,
        [EnumDescription(Name = "ServiceStart", Description = "")]
        ServiceStart = 14,
        [EnumDescription(Name = "ServiceStop", Description = "")]
        ServiceStop = 15,
        [EnumDescription(Name = "PcoIpConnect", Description = "")]
        PcoIpConnect = 16,
        [EnumDescription(Name = "PcoIpReconnect", Description = "")]
        PcoIpReconnect = 17,
        [EnumDescription(Name = "PcoIpDisconnect", Description = "")]
        PcoIpDisconnect = 18,
        [EnumDescription(Name = "ProcessCreated", Description = "")]
        ProcessCreated = 19,
        [EnumDescription(Name = "ProcessDestroyed", Description = "")]
        ProcessDestroyed = 20,
        /// <summary>
        /// PostLogin is the only member here whose display name has a space (Post Login).
        /// </summary>
        [EnumDescription(Name = "Post Login", Description = "")]
        PostLogin = 21
    }

    /// <summary>
    /// Directory fields for an advanced alias, numbered 0 to 24 by position from FirstName to
    /// UserPrincipalName. The telephone fields are not contiguous: Work is 6, while Home through IP
    /// Phone are 15 to 19.
    /// </summary>
    public enum UserDefinedAliasAdvancedFieldType
    {
        [EnumDescription(Name = "First Name", Description = "")]
        FirstName = 0,
        [EnumDescription(Name = "Initials", Description = "")]
        Initials,
        [EnumDescription(Name = "Last Name", Description = "")]
        LastName,
        [EnumDescription(Name = "Display Name", Description = "")]
        DisplayName,
        [EnumDescription(Name = "Description", Description = "")]
        Description,
        [EnumDescription(Name = "Office", Description = "")]
        Office,
        [EnumDescription(Name = "Telephone Number - Work", Description = "")]
        TelephoneNumberWork,
        [EnumDescription(Name = "Email", Description = "")]
        Email,
        [EnumDescription(Name = "Web Page", Description = "")]
        WebPage,
        [EnumDescription(Name = "Street", Description = "")]
        Street,
        [EnumDescription(Name = "P.O. Box", Description = "")]
        PoBox,
        [EnumDescription(Name = "City", Description = "")]
        City,
        [EnumDescription(Name = "State / Province", Description = "")]
        StateProvince,
        [EnumDescription(Name = "Zip / Postal Code", Description = "")]
        ZipPostalCode,
        [EnumDescription(Name = "Country / Region", Description = "")]
        CountryRegion,
        [EnumDescription(Name = "Telephone Number - Home", Description = "")]
        TelephoneNumberHome,
        [EnumDescription(Name = "Telephone Number - Pager", Description = "")]
        TelephoneNumberPager,
        [EnumDescription(Name = "Telephone Number - Mobile", Description = "")]
        TelephoneNumberMobile,
        [EnumDescription(Name = "Telephone Number - Fax", Description = "")]
        TelephoneNumberFax,
        [EnumDescription(Name = "Telephone Number - IP Phone", Description = "")]
        TelephoneNumberIpPhone,
        [EnumDescription(Name = "Notes", Description = "")]
        Notes,
        [EnumDescription(Name = "Title", Description = "")]
        Title,
        [EnumDescription(Name = "Department", Description = "")]
        Department,
        [EnumDescription(Name = "Company", Description = "")]
        Company,
        [EnumDescription(Name = "User Principal Name", Description = "")]
        UserPrincipalName
    }

    /// <summary>
    /// Orders for composing a name; FirstLast (0) is the default, and the two last-name-first
    /// forms, 2 and 3, show a comma in their display names.
    /// </summary>
    public enum UserDefinedAliasNameFormatType
    {
        [EnumDescription(Name = "First Last", Description = "")]
        FirstLast = 0,
        [EnumDescription(Name = "First Middle Last", Description = "")]
        FirstMiddleLast,
        [EnumDescription(Name = "Last, First", Description = "")]
        LastFirst,
        [EnumDescription(Name = "Last, First Middle", Description = "")]
        LastFirstMiddle
    }

    /// <summary>
    /// Name parts for a simple alias. FirstName 0 and LastName 2 have the same numbers as in
    /// UserDefinedAliasAdvancedFieldType, but 1 is MiddleName here and Initials there, so
    /// converting between the two enums by number changes meaning.
    /// </summary>
    public enum UserDefinedAliasSimpleFieldType
    {
        [EnumDescription(Name = "First Name", Description = "")]
        FirstName = 0,
        [EnumDescription(Name = "Middle Name", Description = "")]
        MiddleName,
        [EnumDescription(Name = "Last Name", Description = "")]
        LastName
    }

    /// <summary>
    /// Chooses between the two alias forms; Simple (0) is the default. The member names match the
    /// prefixes of the simple and advanced field enums above.
    /// </summary>
    public enum UserDefinedAliasType
    {
        [EnumDescription(Name = "Simple Alias", Description = "")]
        Simple = 0,
        [EnumDescription(Name = "Advanced Alias", Description = "")]
        Advanced
    }

    /// <summary>
    /// When a user-defined script runs relative to logon and logoff, in time order 0 to 3. Unlike
    /// the other enums, Description holds a short label (Pre-Logon, Post-Logoff) beside the longer
    /// Name.
    /// </summary>
    public enum UserDefinedScriptExecuteDuringType
    {
        [EnumDescription(Name = "Before ProfileUnity at Logon", Description = "Pre-Logon")]
        PreLogon = 0,
        [EnumDescription(Name = "After ProfileUnity at Logon", Description = "Post-Logon")]
        PostLogon,
        [EnumDescription(Name = "Before ProfileUnity at Logoff", Description = "Pre-Logoff")]
        PreLogoff,
        [EnumDescription(Name = "After ProfileUnity at Logoff", Description = "Post-Logoff")]
        PostLogoff
    }

    /// <summary>
    /// Script formats, BatchFile 0 to PowerShell 4. The identifiers (KixtartFile, WshFile) differ
    /// from the display names, so a display name such as Batch / CMD cannot be turned back into a
    /// member with Enum.Parse.
    /// </summary>
    public enum UserDefinedScriptType
    {
        [EnumDescription(Name = "Batch / CMD", Description = "")]
        BatchFile = 0,
        [EnumDescription(Name = "KiXtart", Description = "")]
        KixtartFile,
        [EnumDescription(Name = "Windows Script Host", Description = "")]
        WshFile,
        [EnumDescription(Name = "Executable", Description = "")]
        ExeFile,
        [EnumDescription(Name = "PowerShell", Description = "")]
        PowerShell
    }

    /// <summary>
    /// Has a single member, so MsVhdImage = 0 is also the default value; any other number cast to
    /// this type has no name.
    /// </summary>
    public enum VirtualDiskStorageType
    {
        [EnumDescription(Name = "Microsoft VHD Image", Description = "")]
        MsVhdImage = 0
    }

    /// <summary>
    /// Virtual disk kind; Expandable (0) is the default and Fixed is 1.
    /// </summary>
    public enum VirtualDiskType
    {
        [EnumDescription(Name = "Expandable", Description = "")]
        Expandable = 0,
        [EnumDescription(Name = "Fixed", Description = "")]
        Fixed
    }

    /// <summary>
    /// Wallpaper placement; Tiled (0) is the default, then Centered 1 and Stretched 2.
    /// </summary>
    public enum WallpaperStyleType
    {
        [EnumDescription(Name = "Tiled", Description = "")]
        Tiled = 0,
        [EnumDescription(Name = "Centered", Description = "")]
        Centered,
        [EnumDescription(Name = "Stretched", Description = "")]
        Stretched
    }
}
