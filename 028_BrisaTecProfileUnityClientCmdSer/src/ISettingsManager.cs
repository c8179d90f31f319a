/*
 * Declares the read-only settings the command service uses: data folder and file, log file and
 * level, startup, command and job delays and timeouts, four switches deciding which remote or lock
 * events count as ICA connect or disconnect, optional client optimizations, registry user-init
 * monitoring, app stream prewarm, profile disk detach delay, logoff restart or shutdown, log
 * cleanup timing, and app attach. It also inherits app path and Amazon S3, Google and Azure
 * settings, so one object supplies all of them.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;

namespace BrisaTec.ProfileUnity.Client.CmdService
{
    interface ISettingsManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        string DataFolder { get; }
        string DataFile { get; }
        int DataWatcherDelayInMs { get; }
        string LogFile { get; }
        string LogLevel { get; }
        int ServiceStartupDelayInMs { get; }
        int CmdTimeoutInMs { get; }
        int JobDelayInMs { get; }
        bool IcaConnectTriggeredByRemoteConnect { get; }
        bool IcaConnectTriggerBySessionUnlock { get; }
        bool IcaDisconnectTriggeredByRemoteDisconnect { get; }
        bool IcaDisconnectTriggeredBySessionLock { get; }
        bool RunClientOptimizationLodctr { get; }
        bool RunClientOptimizationPcoip { get; }
        bool RunClientOptimizationPrecache { get; }
        int MonitorRegUserInitForXMs { get; }
        int MonitorRegUserInitDelaySetMs { get; }
        bool AppStreamPrewarm {get;}
        int AppStreamPrewarmDelay {get;}
        int DetachProfileDiskDelay { get; }
        bool LogoffRestarts { get; }
        bool LogoffShutsdown { get; }
        int LogoffShutdownRestartDelayMs { get; }
        int DeleteLogsOlderThanNMinutes { get; }
        int CleanupLogsOnLogonInitialDelayMs { get; }
        int CleanupLogsOnLogonLoopDelayMs { get; }
        bool RunAppAttachIntegration { get; }        
    }
}
