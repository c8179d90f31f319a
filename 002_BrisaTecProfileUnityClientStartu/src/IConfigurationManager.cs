/*
 * Read-only settings contract that combines IAppPathSettings, IS3Settings, IGoogleSettings and
 * IAzureSettings with its own get-only properties, so nothing declared here can be set through it.
 * Its properties group into component version strings paired with version file names, derived
 * paths and log settings, per-component InstallFlag levels with underscore-named sub-flags,
 * boolean switches, millisecond timeouts and a retry count, and string values for the standalone
 * pre-install.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.Startup
{
    interface IConfigurationManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        /// <summary>
        /// Each ...Version string has a matching ...VersionFileName (Client, Elevation, FlexApp,
        /// Profile, ClientDotNet); the pair lines up with the version and versionFileName
        /// parameters of the IFileInstaller install methods.
        /// </summary>
        string ClientVersion { get; }
        string ClientVersionFileName { get; }

        // Calculated fields; convenient shortcuts from the configuration settings
        string SourcePathCalculated { get; }
        string DestinationPathCalculated { get; }
        string LogLevel { get; }
        string LogFileNameAndPathCalculated { get; }


        // Other fields read from ini file
        InstallFlag InstallTools { get; }
        InstallFlag InstallStartMenu { get; }
        InstallFlag InstallElevation { get; }
        InstallFlag InstallElevation_BrisatecElevationService { get; }
        /// <summary>
        /// InstallFlag is ordered from Unknown (-1) through Restart (4), so levels can be tested by
        /// comparison: InstallProfile &gt;= InstallFlag.Install holds for Install (2), Start (3)
        /// and Restart (4) but not for Deploy (1).
        /// </summary>
        InstallFlag InstallProfile { get; }
        InstallFlag InstallProfile_BrisatecProfileService { get; }
        /// <summary>
        /// Each underscore-suffixed flag, such as InstallFlexApp_BrisatecContainerService, is a
        /// separate value; nothing in this contract ties a sub-flag to its parent's level.
        /// </summary>
        InstallFlag InstallFlexApp { get; }
        InstallFlag InstallFlexApp_BrisatecContainerService { get; }
        InstallFlag InstallFlexApp_BrisatecProcInfoService { get; }
        InstallFlag InstallFlexApp_BrisatecUserAppService { get; }
        InstallFlag InstallFlexApp_ProfileDisk { get; }
        InstallFlag InstallFlexApp_FlexAppSandboxInstall { get; }
        InstallFlag InstallFlexApp_LwEnvironmentService { get; }
        bool InstallFlexApp_ProfileDisk_SetPdusecontainerservice { get; }
        bool InstallFlexApp_ProfileDisk_SetPdsecure { get; }
        bool InstallFlexApp_ProfileDisk_SetPdUseJunction { get; }
        /// <summary>
        /// Unlike the bool ProfileDisk settings beside it, this one is a string, so the consumer
        /// decides which values it accepts.
        /// </summary>
        string InstallFlexApp_ProfileDisk_SetPdSkipLocalUsers { get; }
        bool InstallFlexApp_BrisatecContainerService_RunAsServiceAccount { get; }

        InstallFlag InstallClientDotNet { get; }
        InstallFlag InstallClientDotNet_ProuNetCmdService { get; }
        InstallFlag InstallClientDotNet_ProuNetClientService { get; }
        InstallFlag InstallClientDotNet_ProuNetClientLicenseService { get; }
       


        bool Uninstall { get; }

        bool Debug { get; }

        /// <summary>
        /// Milliseconds as an int, like the other InMs and Ms members; 30000 would mean 30 seconds.
        /// </summary>
        int ServiceTimeoutInMs { get; }

        string UserInitToReplaceFileNameAndPath { get; }

        int DecompressZipRetryCount { get; }

        bool PureDotNet { get; }

        bool PreInstallVhdDriver { get; }

        bool RunChainLoader { get; }

        int MaxWaitTimeForClientExeToFinishInMs { get; }

        string ElevationVersion { get; }
        string ElevationVersionFileName { get; }

        string FlexAppVersion { get; }
        string FlexAppVersionFileName { get; }

        string ProfileVersion { get; }
        string ProfileVersionFileName { get; }

        string ClientDotNetVersion { get; }
        string ClientDotNetVersionFileName { get; }

        bool AllowRebootOnContainerServiceUpgrade { get; }

        int WaitTimeIfAppStreamDetectedInMs { get; }

        bool SkipApplicationSetup { get; } // Sometimes we don't want to verify the .ini, temp dir, etc... just kick off BrisatecStandAloneClient.exe

        string TemporaryPath { get; }

        bool SkipDotNetInstall { get; }

        bool DisableSplash_DontHandleDelayedDesktopSwitchTimeout { get; }

        bool EnableMPRNotifications { get; }

        // Standalone Pre-install
        string InstallStandaloneLogOffScript { get; }
        /// <summary>
        /// Every Standalone_ member is a string, even those whose names read as switches, so each
        /// consumer chooses how to read it.
        /// </summary>
        string Standalone_EnableProUClient { get; }
        string Standalone_UserINIPath { get; }
        string Standalone_INIPath { get; }
        string Standalone_ClientServiceCredsPath { get; }
        string Standalone_ClientSettingsPath { get; }
        string Standalone_MountProUServiceAccount { get; }
        string Standalone_MountProULocalAccount { get; }
        string Standalone_AmazonS3StorageCreds { get; }
        string Standalone_PrimaryAzureStorageCreds { get; }
        string Standalone_SecondaryAzureStorageCreds { get; }
        string Standalone_GoogleStorageCreds { get; }
        string Standalone_SecondaryPaths { get; }
        string Standalone_LicenseServerConnectionString { get; }


        int TimeoutMsForIsRDSWmi { get; }

        bool ClientServiceUseSystem { get; }

        // In XenApp if the CredentialManager is locked your PU install will be damaged. We don't want this to happen so we allow for it to be an
        // error (MachineWideError_NeedsRebootDueToCredManagerLockage) or reboot your system.
        bool AllowRebootWhenCredMgrIsLocked { get; }

        bool CleanupSource { get; }

        bool EnableLockDiagnostics { get; }
    }
}
