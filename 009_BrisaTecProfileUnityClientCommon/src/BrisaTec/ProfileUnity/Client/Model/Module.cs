/*
 * Enumerates the configuration modules known to the client, with All and Unassigned placed before
 * the specific modules.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum Module
    {
        /// <summary>
        /// Values are implicit and count up from All = 0, so Unassigned is 1 and ProfileDisk is 46.
        /// Inserting or reordering a member shifts every later number, which matters wherever these
        /// values are stored or compared.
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
