/*
 * Starts the watcher for a configured time. Start reads MonitorRegUserInitForXMs: 0 skips
 * watching, -1 watches until Stop, and other values start watching and schedule a background task
 * that stops it after that many milliseconds. Start and Stop lock on the instance, so their bodies
 * never interleave.
 */
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    internal class MonitorRegUserInit : IMonitorRegUserInit
    {
        private readonly IChainLoadWatcher _chainLoadWatcher;
        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;

        public MonitorRegUserInit(ILogManager logManager, ISettingsManager settingsManager, IChainLoadWatcher chainLoadWatcher)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _chainLoadWatcher = chainLoadWatcher;
        }

        /// <summary>
        /// Both watching branches pass MonitorRegUserInitDelaySetMs to WatchAndReset. The stop task
        /// sleeps outside the lock, so Start returns at once; with 60000, for example, watching
        /// stops a minute after Start. Each call schedules its own stop task.
        /// </summary>
        [Log]
        public virtual void Start()
        {
            lock (this)
            {
                if (_settingsManager.MonitorRegUserInitForXMs == 0)
                {
                    _logManager.WriteDebug("MonitorRegUserInitForXMs is 0, will not monitor");
                    return;
                }

                if (_settingsManager.MonitorRegUserInitForXMs == -1)
                {
                    _logManager.WriteDebug("MonitorRegUserInitForXMs is -1, will monitor indefinitely");
                    _chainLoadWatcher.WatchAndReset(_settingsManager.MonitorRegUserInitDelaySetMs);
                }
                else
                {
                    _logManager.WriteDebug($"MonitorRegUserInitForXMs is {_settingsManager.MonitorRegUserInitForXMs}, will start monitor");
                    _chainLoadWatcher.WatchAndReset(_settingsManager.MonitorRegUserInitDelaySetMs);

                    var taskStopWatching = new Task(() =>
                    {
                        _logManager.WriteDebug("taskStopWatching begin");
                        _logManager.WriteDebug($"taskStopWatching going to sleep for {_settingsManager.MonitorRegUserInitForXMs}");
                        Thread.Sleep(_settingsManager.MonitorRegUserInitForXMs);
                        _chainLoadWatcher.StopWatching();
                        _logManager.WriteDebug("taskStopWatching end");
                    });
                    taskStopWatching.Start();
                }
            }
        }

        /// <summary>
        /// Stops the watcher at once. A stop task still pending from Start will later call
        /// StopWatching again.
        /// </summary>
        [Log]
        public virtual void Stop()
        {
            lock (this)
            {
                _chainLoadWatcher.StopWatching();
            }
        }
    }
}
