using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup
{
    /// <summary>
    /// Manages settings for running a ProfileUnity utility (not tied to UEM context like individual agent/certificate/user settings)
    /// </summary>
    internal interface ISettingsManager
    {
        /// <summary>
        /// <see cref="ILogManager.GetFullFilePath(string, bool)"/>
        /// </summary>
        string LogFile { get; }

        /// <summary>
        /// <see cref="ILogManager.ILogManager(string, string)"/>
        /// </summary>
        string LogLevel { get; }

        /// <summary>
        /// maximum number of milliseconds to wait for a process to start or stop (see WaitIntervalInMs)
        /// </summary>
        int WaitMaxInMs { get; }

        /// <summary>
        /// number of milliseconds to wait between checks for process start or stop
        /// </summary>
        int WaitIntervalInMs { get; }

        /// <summary>
        /// number of milliseconds of a buffer to wait after process start or stop found before proceed
        /// </summary>
        int WaitAdditionalInMs { get; }

        /// <summary>
        /// comma-delimited list of process names to wait for watching for their start or exit
        /// </summary>
        string WaitForProcess { get; }
        
        /// <summary>
        /// if true, perform no operations, meant for debugging
        /// </summary>
        bool Debug { get; }

        /// <summary>
        /// Start Menu folder path, which may hold environment variables. It is created and then
        /// deleted once explorer is running, and an empty value skips that step.
        /// </summary>
        string ForceRefreshFolder { get; }

        /// <summary>
        /// Milliseconds to wait before creating the folder; zero or negative means no wait.
        /// </summary>
        int WaitMsBeforeCreateForceRefresh { get; }

        /// <summary>
        /// Milliseconds the folder stays before it is deleted; zero or negative deletes it right
        /// away.
        /// </summary>
        int WaitMsBeforeDeleteForceRefresh { get; }
    }
}
