/*
 * Enumerates module kinds for trigger points as consecutive integers 0 to 73, 74 members in all.
 * Members 0 to 39 carry an EnumDescription and members 40 to 73 carry none. Several later members
 * have names close to earlier ones but hold different values.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     TriggerPointModuleType
    /// </summary>
    public enum TriggerPointModuleType
    {
        /// <summary>
        /// From here to PrinterInstalls (34), each Name string spells the member identifier
        /// exactly, so for these values the label and ToString() give the same text.
        /// </summary>
        [EnumDescription(Name = "PrivilegeElevation", Description = "")]
        PrivilegeElevation = 0,

        [EnumDescription(Name = "FlexAppUia", Description = "")]
        FlexAppUia = 1,

        [EnumDescription(Name = "FlexAppDia", Description = "")]
        FlexAppDia = 2,

        [EnumDescription(Name = "VirtualDisks", Description = "")]
        VirtualDisks = 3,

        [EnumDescription(Name = "PortabilitySave", Description = "")]
        PortabilitySave = 4,

        [EnumDescription(Name = "PortabilityRestore", Description = "")]
        PortabilityRestore = 5,

        [EnumDescription(Name = "ProfileCleanup", Description = "")]
        ProfileCleanup = 6,

        [EnumDescription(Name = "UserDefinedAliases", Description = "")]
        UserDefinedAliases = 7,

        [EnumDescription(Name = "UserDefinedScripts", Description = "")]
        UserDefinedScripts = 8,

        [EnumDescription(Name = "ApplicationLauncher", Description = "")]
        ApplicationLauncher = 9,

        [EnumDescription(Name = "DriveMapping", Description = "")]
        DriveMapping = 10,

        [EnumDescription(Name = "EnvironmentVariables", Description = "")]
        EnvironmentVariables = 11,

        [EnumDescription(Name = "FolderRedirection", Description = "")]
        FolderRedirection = 12,

        [EnumDescription(Name = "IniFiles", Description = "")]
        IniFiles = 13,

        [EnumDescription(Name = "InternetExplorer", Description = "")]
        InternetExplorer = 14,

        [EnumDescription(Name = "InternetProxy", Description = "")]
        InternetProxy = 15,

        [EnumDescription(Name = "Inventory", Description = "")]
        Inventory = 16,

        [EnumDescription(Name = "MapiProfiles", Description = "")]
        MapiProfiles = 17,

        [EnumDescription(Name = "MessageBoxes", Description = "")]
        MessageBoxes = 18,

        [EnumDescription(Name = "OfficeFileLocations", Description = "")]
        OfficeFileLocations = 19,

        [EnumDescription(Name = "OfficeOptions", Description = "")]
        OfficeOptions = 20,

        [EnumDescription(Name = "Outlook", Description = "")]
        Outlook = 21,

        [EnumDescription(Name = "Path", Description = "")]
        Path = 22,

        [EnumDescription(Name = "Printers", Description = "")]
        Printers = 23,

        [EnumDescription(Name = "RdpClient", Description = "")]
        RdpClient = 24,

        [EnumDescription(Name = "Registry", Description = "")]
        Registry = 25,

        [EnumDescription(Name = "Shortcuts", Description = "")]
        Shortcuts = 26,

        [EnumDescription(Name = "ThinApp", Description = "")]
        ThinApp = 27,

        [EnumDescription(Name = "TimeSync", Description = "")]
        TimeSync = 28,

        [EnumDescription(Name = "WindowsOptions", Description = "")]
        WindowsOptions = 29,

        [EnumDescription(Name = "TriggerPoints", Description = "")]
        TriggerPoints = 30,

        [EnumDescription(Name = "AppRestrictions", Description = "")]
        AppRestrictions = 31,

        [EnumDescription(Name = "FileAssociations", Description = "")]
        FileAssociations = 32,

        [EnumDescription(Name = "AdministrativeTemplates", Description = "")]
        AdministrativeTemplates = 33,

        [EnumDescription(Name = "PrinterInstalls", Description = "")]
        PrinterInstalls = 34,

        /// <summary>
        /// From AppstreamApps (35) to FlexAppOnes (39), the Name differs from the identifier.
        /// Examples are "App-V Apps" for AppVApps and "Registry Redirection" for RegistryRedirects,
        /// so for these five, matching by label and matching by identifier use different strings.
        /// </summary>
        [EnumDescription(Name = "Appstream Apps", Description = "")]
        AppstreamApps = 35,

        [EnumDescription(Name = "App-V Apps", Description = "")]
        AppVApps = 36,

        [EnumDescription(Name = "MSIX Apps", Description = "")]
        MSIXApps = 37,

        [EnumDescription(Name = "Registry Redirection", Description = "")]
        RegistryRedirects = 38,

        [EnumDescription(Name = "FlexApp Ones", Description = "")]
        FlexAppOnes = 39,
        // Members the client code names (settled from its uses).
        All = 40,
        /// <summary>
        /// From All (40) on, members have no EnumDescription, so reading that attribute through
        /// reflection returns nothing for values 40 to 73.
        /// </summary>
        ApplicationRestrictions = 41,
        /// <summary>
        /// Appv (42) is a separate value from AppVApps (36). The names differ by more than letter
        /// case, so even a case-insensitive Enum.Parse keeps them apart.
        /// </summary>
        Appv = 42,
        AzureFiles = 43,
        ClientWork = 44,
        DefaultPrinters = 45,
        Desktop = 46,
        Drives = 47,
        EmailSignature = 48,
        Events = 49,
        /// <summary>
        /// FileAssociation (50) is a separate value from FileAssociations (32), and FlexAppOne (53)
        /// is separate from FlexAppOnes (39). A name lookup that adds or drops the trailing s lands
        /// on a different number.
        /// </summary>
        FileAssociation = 50,
        Files = 51,
        FlexAppClient = 52,
        FlexAppOne = 53,
        Folders = 54,
        HideDrives = 55,
        Ie = 56,
        IniWriters = 57,
        LogOff = 58,
        LogOffSave = 59,
        /// <summary>
        /// MSIX (60) is distinct from MSIXApps (37), and Ie (56) is distinct from InternetExplorer
        /// (14), although the names overlap in meaning.
        /// </summary>
        MSIX = 60,
        NetworkProjector = 61,
        Odbc = 62,
        /// <summary>
        /// Outlook2010 (63) is its own value, separate from Outlook (21). Likewise
        /// ApplicationRestrictions (41) is separate from AppRestrictions (31).
        /// </summary>
        Outlook2010 = 63,
        Permissions = 64,
        PortAndPolicies = 65,
        Profile = 66,
        RegistrySettings = 67,
        Services = 68,
        ShellOptions = 69,
        Sounds = 70,
        StartMenu = 71,
        TerminalAppCompat = 72,
        /// <summary>
        /// TerminalStartApp is the highest value, 73. Because every value from 0 up is used, a
        /// stored integer of 74 or more, or below 0, matches no member.
        /// </summary>
        TerminalStartApp = 73
    }
}
