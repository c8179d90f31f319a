/*
 * Read-only settings for deployment: versions and version-file names per component, source and
 * destination paths, logging, InstallFlag levels per component, timeouts, and switches for
 * uninstall, the VHD driver and reboot.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.Startup
{
    internal interface IConfigurationManager : IAppPathSettings
    {
        string ClientVersion { get; }
        string ClientVersionFileName { get; }
        string SourcePathCalculated { get; }
        string DestinationPathCalculated { get; }

        string LogLevel { get; }
        string LogFileNameAndPathCalculated { get; }

        /// <summary>
        /// Each InstallFlag sets how far a component goes; FlexAppManager checks
        /// InstallContainerService at the Install and Start levels.
        /// </summary>
        InstallFlag InstallElevationService { get; }
        InstallFlag InstallFlexAppService { get; }
        InstallFlag InstallProfileCleanupService { get; }
        InstallFlag InstallStartMenu { get; }
        InstallFlag InstallProfileDiskConfig { get; }
        InstallFlag InstallClientDotNet { get; }
        InstallFlag InstallClientDotNetService { get; }
        InstallFlag InstallContainerService { get; }

        bool Uninstall { get; }
        bool Debug { get; }
        int ServiceTimeoutInMs { get; }
        string UserInitToReplaceFileNameAndPath { get; }

        int DecompressZipRetryCount { get; }
        bool PureDotNet { get; }

        /// <summary>
        /// Gates both VHD creation after deployment and VHD removal before reverse deployment in
        /// FlexAppManager.
        /// </summary>
        bool PreInstallVhdDriver { get; }

        int MaxWaitTimeForClientExeToFinishInMs { get; }
        string ElevationVersion { get; }
        string ElevationVersionFileName { get; }
        string FlexAppVersion { get; }
        string FlexAppVersionFileName { get; }
        string ProfileVersion { get; }
        string ProfileVersionFileName { get; }
        string ClientDotNetVersion { get; }
        string ClientDotNetVersionFileName { get; }
        /// <summary>
        /// Lets FlexAppManager.Deploy reverse-deploy and restart the machine when the component is
        /// outdated and the container service is installed.
        /// </summary>
        bool AllowRebootOnContainerServiceUpgrade { get; }
    }
}
