using BrisaTec.ProfileUnity.Client.CmdService.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    /// <summary>
    /// Runs each started interval job every IntervalInSeconds (first run one interval after
    /// Start) until it is stopped; a job already started is not started twice.
    /// </summary>
    internal class IntervalJobService : IIntervalJobService
    {
        private readonly ICmdExecutor _cmdExecutor;
        private readonly ILogManager _logManager;
        private readonly Dictionary<CommandLineJob, Timer> _timers = new Dictionary<CommandLineJob, Timer>();

        public IntervalJobService(ICmdExecutor cmdExecutor, ILogManager logManager)
        {
            _cmdExecutor = cmdExecutor;
            _logManager = logManager;
        }

        public void Start(CommandLineJob commandLineJob, ExecutionData executionData)
        {
            // A missing or non-positive interval is logged and ignored, so no timer is created for
            // it.
            if (commandLineJob.IntervalInSeconds == null || commandLineJob.IntervalInSeconds <= 0)
            {
                _logManager.WriteWarning($"IntervalJobService.Start job {commandLineJob.Uid()} has no interval, not started");
                return;
            }

            lock (_timers)
            {
                // A second Start for a job already in the dictionary is ignored, so its timer
                // keeps its first ExecutionData.
                if (_timers.ContainsKey(commandLineJob)) return;
                // For example, 300 seconds gives 300000 ms, used for both the first delay and the
                // period.
                var intervalMs = commandLineJob.IntervalInSeconds.Value * 1000;
                _logManager.WriteDebug($"IntervalJobService.Start job {commandLineJob.Uid()} user:{commandLineJob.User} every {intervalMs} ms in session {executionData.SessionId}");
                // Callbacks run on pool threads, so a run that lasts longer than the interval
                // overlaps the next one.
                _timers[commandLineJob] = new Timer(_ => Run(commandLineJob, executionData), null, intervalMs, intervalMs);
            }
        }

        public void Stop(CommandLineJob commandLineJob)
        {
            lock (_timers)
            {
                if (!_timers.TryGetValue(commandLineJob, out var timer)) return;
                // Disposing does not wait for a callback that is already running.
                timer.Dispose();
                _timers.Remove(commandLineJob);
                _logManager.WriteDebug($"IntervalJobService.Stop job {commandLineJob.Uid()} user:{commandLineJob.User}");
            }
        }

        public void Stop()
        {
            lock (_timers)
            {
                // The keys are copied because Stop removes entries; re-entering the lock on the
                // same thread is allowed.
                foreach (var job in _timers.Keys.ToList()) Stop(job);
            }
        }

        private void Run(CommandLineJob commandLineJob, ExecutionData executionData)
        {
            try
            {
                // An exception escaping a timer callback would end the process, so it is logged
                // here instead.
                _cmdExecutor.ExecuteSynchronous(commandLineJob, executionData);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("IntervalJobService.Run exception");
                _logManager.WriteError(ex);
            }
        }
    }
}
