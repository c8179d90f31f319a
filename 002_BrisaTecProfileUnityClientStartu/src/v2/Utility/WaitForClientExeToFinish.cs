/*
 * Blocks while the client exe reported by IClientExeCommand is running, polling every 500 ms until
 * it stops or a configured time limit passes. Wait returns false when nothing was running at the
 * start or when the exe finished. It returns true only when the exe is still running after the
 * limit, so a true result tells the caller it is going ahead while the exe is still active.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal class WaitForClientExeToFinish : IWaitForClientExeToFinish
    {
        private readonly IClientExeCommand _clientExeCommand;
        private readonly IConfigurationManager _configurationManager;
        private readonly ILogManager _logManager;

        public WaitForClientExeToFinish(IClientExeCommand clientExeCommand, IConfigurationManager configurationManager, ILogManager logManager)
        {
            _clientExeCommand = clientExeCommand;
            _configurationManager = configurationManager;
            _logManager = logManager;
        }

        [Log]
        public virtual bool Wait()
        {
            if (!_clientExeCommand.IsRunning())
            {
                _logManager.WriteDebug("client net exe is not running, done");
                return false;    // not waited
            }
            _logManager.WriteDebug("client net exe is running, will wait for it to finish");

            int totalMs = 0;
            int maxWaitTimeForClientExeToFinishInMs = _configurationManager.MaxWaitTimeForClientExeToFinishInMs;
            int waitIntervalInMs = 500;
            _logManager.WriteDebug($"maxWaitTimeForClientExeToFinishInMs : {maxWaitTimeForClientExeToFinishInMs}");
            _logManager.WriteDebug($"waitIntervalInMs                    : {waitIntervalInMs}");

            // The counter is checked with <= before each sleep, so the wait can run one interval
            // past the limit. With a 2000 ms limit the loop sleeps at totals 0 through 2000, five
            // times, 2500 ms in all. A negative limit skips the loop entirely.
            while (_clientExeCommand.IsRunning() && totalMs <= maxWaitTimeForClientExeToFinishInMs)
            {
                _logManager.WriteWarning("  client net exe is still running...");
                totalMs += waitIntervalInMs;
                Thread.Sleep(waitIntervalInMs);
            }

            var isClientExeRunning = _clientExeCommand.IsRunning();
            if (isClientExeRunning)
                _logManager.WriteWarning("client net exe is still running, but max wait exceeded, done");
            else
                _logManager.WriteDebug("client net exe is done running, done");

            return isClientExeRunning;
        }
    }
}
