/*
 * Runs configured trigger jobs when monitored processes are created or destroyed. Start loads the
 * process tracker, groups the ProcessCreated and ProcessDestroyed trigger jobs by lower-cased
 * process name, then starts the process monitor and subscribes the handler on a separate thread.
 * For each reported change the handler looks up jobs by name, pauses a newly created process,
 * keeps only jobs whose User matches the stored user of the change's session, runs each job on its
 * own thread through ICmdExecutor.ExecuteSynchronous, joins those threads, and finally resumes the
 * process. Stop unsubscribes, stops the monitor and drops both maps.
 */
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using CommandLineJob = BrisaTec.ProfileUnity.Client.CmdService.Model.CommandLineJob;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

// @formatter:off

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    internal class ProcessJobService : IProcessJobService
    {
        private readonly ICmdExecutor _cmdExecutor;
        private readonly IJobManager _jobManager;
        private readonly BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager _logManager;
        private readonly IProcessMonitorManager _processMonitorManager;
        private readonly IProcessTracker _processTracker;
        private readonly ISettingsManager _settingsManager;
        private readonly IUserManager _userManager;

        /// <summary>
        /// Built in Start before the handler is subscribed and set to null in Stop. Keys are the
        /// lower-cased ProcessName of each job.
        /// </summary>
        private Dictionary<string, List<CommandLineJob>> _processCreatedJobsKeyedByProcessName;
        private Dictionary<string, List<CommandLineJob>> _processDestroyedJobsKeyedByProcessName;

        public ProcessJobService(BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager logManager, IJobManager jobManager,
            IProcessMonitorManager processMonitorManager, IUserManager userManager, ICmdExecutor cmdExecutor, ISettingsManager settingsManager, IProcessTracker processTracker)
        {
            _logManager = logManager;
            _jobManager = jobManager;
            _processMonitorManager = processMonitorManager;
            _userManager = userManager;
            _cmdExecutor = cmdExecutor;
            _settingsManager = settingsManager;
            _processTracker = processTracker;
        }


        public void Start()
        {
            _logManager.WriteDebug("ProcessJobService.Start");

            // The tracker takes its process names from the same trigger jobs.
            _processTracker.Load();

            // Jobs are grouped by lower-cased ProcessName, so names differing only in case
            // share one entry.
            _processCreatedJobsKeyedByProcessName =
                _jobManager.GetJobs(EventType.ProcessCreated, JobType.Trigger)
                    .GroupBy(x => x.ProcessName.ToLowerInvariant())
                    .ToDictionary(x => x.Key, x => x.ToList());

            // Built the same way as the created map, from ProcessDestroyed trigger jobs.
            _processDestroyedJobsKeyedByProcessName =
                _jobManager.GetJobs(EventType.ProcessDestroyed, JobType.Trigger)
                    .GroupBy(x => x.ProcessName.ToLowerInvariant())
                    .ToDictionary(x => x.Key, x => x.ToList());


            // Monitor start and event subscription happen on a separate thread so Start returns
            // without waiting for the monitor.
            // An exception is logged, not left unhandled, since on a plain thread that ends the
            // service process.
            var thread = new Thread(() =>
            {
                try
                {
                    _logManager.WriteDebug("starting process monitor manager...");
                    _processMonitorManager.Start();
                    _logManager.WriteDebug("started process monitor manager.");
                    _processMonitorManager.ProcessChanged += OnProcessChanged;
                    _logManager.WriteDebug("listening for process monitor manager process changed event.");
                }
                catch (Exception e)
                {
                    _logManager.WriteError("ProcessJobService.Start  Thread exception");
                    _logManager.WriteError(e);
                }
            });
            thread.Start();
        }

        public void Stop()
        {
            _logManager.WriteDebug("ProcessJobService.Stop");
            _processMonitorManager.ProcessChanged -= OnProcessChanged;
            _processMonitorManager.Stop();

            _processCreatedJobsKeyedByProcessName = null;
            _processDestroyedJobsKeyedByProcessName = null;
        }

        /// <summary>
        /// Changes in one event are handled one after another, each blocking until its job threads
        /// are joined or time out.
        /// </summary>
        private void OnProcessChanged(object sender, ProcessChangedEventArgs processChangedEventArgs)
        {
            try
            {
                foreach (ProcessChange processChange in processChangedEventArgs.ProcessChanges)
                {
                    // The tracker is told about every change, even for names with no jobs. Its
                    // result goes to each job as AlreadyTracked, which rule 3 in CmdExecutor uses
                    // to skip process-created jobs.
                    bool alreadyTracked = _processTracker.OnProcessChanged(processChange);
                    bool isPaused = false;
                    var processNameLower = processChange.Name.ToLowerInvariant();

                    try
                    {
                        // -1 is Timeout.Infinite for Thread.Join, so joins for destroyed-process
                        // jobs wait without limit; only created-process jobs get CmdTimeoutInMs.
                        var cmdTimeoutInMs = -1;

                        List<CommandLineJob> commandLineJobs;
                        if (processChange.Type == ProcessChangeType.Created &&
                            _processCreatedJobsKeyedByProcessName.ContainsKey(processNameLower))
                        {
                            cmdTimeoutInMs = _settingsManager.CmdTimeoutInMs;
                            // The result is kept and passed to ResumeProcess in the finally block.
                            isPaused = _processMonitorManager.PauseProcess(processChange.Id);
                            commandLineJobs = _processCreatedJobsKeyedByProcessName[processNameLower];
                        }
                        else if (processChange.Type == ProcessChangeType.Destroyed &&
                                 _processDestroyedJobsKeyedByProcessName.ContainsKey(processNameLower))
                        {
                            commandLineJobs = _processDestroyedJobsKeyedByProcessName[processNameLower];
                        }
                        else
                        {
                            // The continue still runs the finally block, which calls ResumeProcess
                            // with isPaused false.
                            continue;
                        }

                        var storedUserName = _userManager.GetStoredUser(processChange.SessionId);
                        // String == is ordinal and case-sensitive, so only jobs whose User exactly
                        // equals the stored name survive. If the stored user is null, only jobs
                        // with a null User match.
                        commandLineJobs = commandLineJobs.Where(x => x.User == storedUserName).ToList();

                        var threads = new List<Thread>();
                        foreach (CommandLineJob commandLineJob in commandLineJobs)
                        {
                            // Locals captured by the lambda, so each thread works on its own job
                            // and change.
                            var job = commandLineJob;
                            var change = processChange;
                            var workerThread = new Thread(() =>
                            {
                                try
                                {
                                    ExecutionData executionData = new ExecutionData {SessionId = change.SessionId, AlreadyTracked = alreadyTracked};
                                    _cmdExecutor.ExecuteSynchronous(job, executionData);
                                }
                                catch (Exception e)
                                {
                                    _logManager.WriteError("ProcessJobService.OnProcessChanged  Thread exception");
                                    _logManager.WriteError(e);
                                }
                            });

                            threads.Add(workerThread);
                            workerThread.Start();
                        }

                        foreach (Thread thread in threads)
                        {
                            // Joins run in sequence, so with three stuck jobs and a 30000 ms
                            // timeout the wait can reach about 90 s. A thread that times out keeps
                            // running and is only logged; the process is resumed anyway.
                            if (!thread.Join(cmdTimeoutInMs))
                            {
                                _logManager.WriteDebug("ProcessJobService.OnProcessChanged  Thread join terminated, timeout exceeded.");
                            }
                        }
                    }
                    finally
                    {
                        _processMonitorManager.ResumeProcess(processChange.Id, isPaused);
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.WriteError("ProcessJobService.OnProcessChanged exception");
                _logManager.WriteError(e);
                throw;
            }
        }
    }
}
