using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32
{
    /// <summary>Logs when Windows signals that the session is ending (logoff or shutdown) while this process runs.</summary>
    public class DetectSystemShutdown : IDetectSystemShutdown
    {
        private readonly ILogManager _logManager;

        public DetectSystemShutdown(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>Hooks the session-ending events and returns at once.</summary>
        public void Monitor()
        {
            SystemEvents.SessionEnding += (sender, args) => _logManager.WriteWarning("session ending detected, reason: " + args.Reason);
            SystemEvents.SessionEnded += (sender, args) => _logManager.WriteWarning("session ended detected, reason: " + args.Reason);
        }
    }
}
