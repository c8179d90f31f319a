/*
 * Declares the read-only settings the client consults while running. It combines the inherited
 * portability, app path and Amazon S3, Google and Azure credential settings with its own values
 * for logging, run mode, module selection, postflight, splash, caching and per-module timeouts,
 * retries and parallelism. Every member is a get-only property, so readers of this interface
 * cannot change a setting through it. No ranges are fixed here: timeouts, delays, retry counts and
 * group sizes are plain ints, and strings such as Ini or LogPath may hold any value the
 * implementation supplies.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client
{
    /// <summary>
    /// Internal interface
    /// </summary>
    internal interface ISettingsManager: IPortabilitySettings, IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        string LogLevel { get; }
        string LogName { get; }
        string LogPath { get; }
        bool LogPerModule { get; }
        string Ini { get; }
        bool Silent { get; }
        /// <summary>
        /// Mode is a ConfigurationMode value, separate from the bool run-kind flags below.
        /// </summary>
        ConfigurationMode Mode { get; }
        /// <summary>
        /// IsLogon, IsLogoff, IsPostflight and IsTrigger are independent bools, and nothing here
        /// makes them mutually exclusive, so more than one may be true at once.
        /// </summary>
        bool IsLogon { get; }
        bool IsLogoff { get; }
        bool IsPostflight { get; }
        bool IsTrigger { get; }
        bool Cache { get; }
        bool Splash { get; }
        bool InitialLogon { get; }
        /// <summary>
        /// The property is get-only but returns a List, so a caller can still add or remove modules
        /// in the returned list.
        /// </summary>
        List<Model.Module> Module { get; }
        string FilterResults { get; }
        bool PostflightEarlyViaKix { get; }
        /// <summary>
        /// PostflightDelayInMs and the other timing values are plain ints, so zero or negative
        /// values are not ruled out by this interface.
        /// </summary>
        int PostflightDelayInMs { get; }
        string ScriptName { get; }
        /// <summary>
        /// SuppressErrors is also declared in the inherited IPortabilitySettings; one public
        /// property in an implementing class satisfies both declarations.
        /// </summary>
        bool SuppressErrors { get; }
        bool DisplaySuppressedErrors { get; }
        bool AsyncModule { get; }
        int PrintersConnectTimeoutInMs { get; }
        int PrintersMaxAttemptsToAdd { get; }
        int PrintersWaitBetweenRetriesInMs { get; }
        int DriveMappingMapTimeoutInMs { get; }
        bool RegistryLocalBackupRestoreForRegModule { get; }
        bool RegistryLocalBackupRestoreForAdmxModule { get; }
        bool DisableSplash_DontHandleDelayedDesktopSwitchTimeout { get; }
        bool PrintersDisablePostflight { get; }
        bool ProfileDiskHealthCheck { get; }
        bool FileAssociationBackup { get; }
        int FlexAppVhdMountTimeoutMs { get; }
        int ShortcutPostFlightWaitMs { get; }
        string ShortcutModuleVersion { get; }
        bool OneLog { get; }
        bool SkipAdUserFieldPreload { get; }
        bool FilterParallelEvaluation { get; }
        bool LayeredAppParallelEvaluation { get; }
        bool FlexAppNonJitCutReplayInBulk { get; }
        bool FlexAppNonJitCutReplayInParallel { get; }
        int FlexAppBulkMountMaxGroupSize { get; }
        bool LayeredAppAsyncExecution { get; }
        string OfflineTestDnsEntry { get; }
        int OfflineTestTimeoutMs { get; }
        int AzureGetGroupMaxTries { get; }
        int AzureGetGroupTimeoutSeconds { get; }
        int TimeoutMsForIsRDSWmi { get; }
        int PowershellScriptFilterTimeoutMs { get; }
        int FlexAppMaxTries { get; }
        int FlexAppSleepBetweenTriesMs { get; }
        bool HideAppRestrictNotify { get; }
    }
}
