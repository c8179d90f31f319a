/*
 * Internal list of the configuration modules with no explicit numbers, so each value is its
 * position: All is 0, Unassigned is 1, and ProfileDisk, the 47th member, is 46. Inserting a member
 * shifts every later value by one.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    internal enum Module
    {
        /// <summary>
        /// The enum is not marked as flags, so All is just the value 0 and not a combination of the
        /// others.
        /// </summary>
        All,
        Unassigned,
        PrivilegeElevation,
        ProfileCleanup,
        UserDefinedAliases,
        FlexAppUIA,
        VirtualDisks,
        ApplicationLauncher,
        DriveMapping,
        EnvironmentVariables,
        FolderRedirection,
        INIFiles,
        InternetExplorer,
        InternetProxy,
        Inventory,
        MAPIProfiles,
        MessageBoxes,
        OfficeFileLocations,
        OfficeOptions,
        Outlook,
        Path,
        Printers,
        Registry,
        Shortcuts,
        ThinApp,
        TimeSync,
        WindowsOptions,
        FlexAppDIA,
        PortabilitySettings,
        RDPClient,
        UserDefinedScripts,
        TriggerPoints,
        AppRestrictions,
        DesktopStartMenus,
        RegistryLocalBackup,
        FileAssociations,
        AdministrativeTemplate,
        RegistryRedirection,
        AppstreamApps,
        MsixApps,
        AppVApps,
        FlexAppOnes,
        FileAssociationBackup,
        Fonts,
        PrinterInstalls,
        Filters,
        ProfileDisk
    }
}
