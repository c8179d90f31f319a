/*
 * Runs command-line jobs as child processes, either on a background worker or on the calling
 * thread, and coordinates concurrent runs through a static list of running jobs shared by every
 * instance. Under that list's lock a job registers itself only if no running job matches it. Three
 * rules then decide its fate: a match on user, domain, exe and args waits for the other job and
 * returns without running; a match on user, domain and uid waits until it can register, then runs;
 * a process-created job for an already tracked process is skipped. Jobs that pass sleep for their
 * delays, launch each exe in turn, and are taken off the list in a finally block.
 */
using EventType = BrisaTec.ProfileUnity.Client.Common.CmdService.EventType;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

// @formatter:off

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    /// <summary>
    /// Per-run context handed in with the job: the session to launch in and the tracker's verdict
    /// that rule 3 reads.
    /// </summary>
    internal class ExecutionData
    {
        /// <summary>
        /// Zero, which is also the default when the property is never set, selects a regular
        /// process launch; any other value launches inside that session.
        /// </summary>
        public int SessionId { get; set; }
        public bool AlreadyTracked { get; set; }
    }

    internal class CmdExecutor : ICmdExecutor
    {
        /// <summary>
        /// Static lock taken around multi-line log blocks, so the detail lines of concurrent
        /// executions are written together rather than mixed.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// Static, so every CmdExecutor instance sees the same running jobs; all access locks on
        /// the list object itself.
        /// </summary>
        private static readonly List<CommandLineJob> RunningJobs =  new List<CommandLineJob>();

        private readonly BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;


        public CmdExecutor(BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager logManager, ISettingsManager settingsManager)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Returns at once; the work runs on a BackgroundWorker thread. An exception thrown in
        /// DoWork is caught by BackgroundWorker and handed to RunWorkerCompleted rather than to
        /// this caller.
        /// </summary>
        public void ExecuteAsynchronous(CommandLineJob commandLineJob, ExecutionData executionData)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                ExecuteSynchronous(commandLineJob, executionData);
            };

            bw.RunWorkerAsync();
        }


        /// <summary>
        /// Blocks the caller until every exe of the job has run, a rule has skipped it, or a wait
        /// has timed out.
        /// </summary>
        public void ExecuteSynchronous(CommandLineJob commandLineJob, ExecutionData executionData)
        {
            

            try
            {
                bool isJobWithSameUserDomainExeArgsAlreadyRunning;
                bool isJobWithSameUserDomainUidAlreadyRunning;
                // Both checks and the add happen under one lock, so no other thread can register a
                // matching job between the check and the add. Monitor locks are reentrant, so the
                // helpers taking the same lock again do not deadlock.
                lock (RunningJobs)
                {
                    isJobWithSameUserDomainExeArgsAlreadyRunning = IsJobWithSameUserDomainExeArgsAlreadyRunning(commandLineJob);
                    isJobWithSameUserDomainUidAlreadyRunning = IsJobWithSameUserDomainUidAlreadyRunning(commandLineJob);
                    // A job that matches on either key is not registered here. Rule 1 never
                    // registers it, and rule 2 registers it later.
                    if (!isJobWithSameUserDomainExeArgsAlreadyRunning && !isJobWithSameUserDomainUidAlreadyRunning)
                    {
                        RunningJobs.Add(commandLineJob);
                    }
                }

                _logManager.WriteInfo("CmdExecutor.Execute Start");
                LogJobInfo(commandLineJob, executionData);

                // rule 1: if same exe/args are already running, we skip to avoid doubling similar job info for the same user/domain
                if (isJobWithSameUserDomainExeArgsAlreadyRunning)
                {
                    lock (Locker)
                    {
                        _logManager.WriteInfo("CmdExecutor.Execute RULE #1: skipping job, the same job (user,domain,exe,args) is already running, will wait for other job to finish, then just return");
                    }

                    // The job polls every 100 ms while the other run is still listed. With
                    // CmdTimeoutInMs of 1000 the condition holds at 0 through 1000, so the job
                    // sleeps at most 11 times, about 1.1 s.
                    int completedDelayMs = 0;
                    int maxDelayMs = _settingsManager.CmdTimeoutInMs;
                    while (IsJobWithSameUserDomainExeArgsAlreadyRunning(commandLineJob) && completedDelayMs <= maxDelayMs)
                    {
                        Thread.Sleep(100);
                        completedDelayMs += 100;
                    }

                    // Both outcomes return without running the job. Because it was never added to
                    // RunningJobs, the finally block finds nothing to remove.
                    if (completedDelayMs >= maxDelayMs)
                    {
                        lock (Locker)
                        {
                            _logManager.WriteInfo("CmdExecutor.Execute RULE #1: skipped job, the same job (user,domain,exe,args) was already running, done waiting, max wait reached, returning");
                            return;
                        }
                    }

                    lock (Locker)
                    {
                        _logManager.WriteInfo("CmdExecutor.Execute RULE #1: skipped job, the same job (user,domain,exe,args) was already running, done waiting, other job finished, returning");
                        return; // other guy was done doing the work now, just return
                    }
                }

                // rule 2: if same user/domain/uid are already RUNNING, we must queue up  to avoid doing jobs like infinite copies/deletes
                if (isJobWithSameUserDomainUidAlreadyRunning)
                {
                    lock (Locker)
                    {
                        _logManager.WriteInfo("CmdExecutor.Execute RULE #2: pausing job, the same job (user,domain,uid) is already running, will wait for other job to finish, then execute");
                    }

                    int completedDelayMs = 0;
                    int maxDelayMs = _settingsManager.CmdTimeoutInMs;
                    bool registered = false;
                    // Each pass repeats the uid check and, if it is clear, adds the job. Otherwise
                    // it sleeps 100 ms, using the same timeout arithmetic as rule 1.
                    while (!registered && completedDelayMs <= maxDelayMs)
                    {
                        lock (RunningJobs)
                        {
                            if (!IsJobWithSameUserDomainUidAlreadyRunning(commandLineJob))
                            {
                                RunningJobs.Add(commandLineJob);
                                registered = true;
                            }
                        }
                        if (!registered)
                        {
                            Thread.Sleep(100);
                            completedDelayMs += 100;
                        }
                    }

                    // On timeout the job returns without running and was never registered.
                    if (completedDelayMs >= maxDelayMs)
                    {
                        lock (Locker)
                        {
                            _logManager.WriteInfo("CmdExecutor.Execute RULE #2: unpaused job, the same job (user,domain,uid) was already running, done waiting, max wait reached, returing");
                            return;
                        }
                    }

                    lock (Locker)
                    {
                        _logManager.WriteInfo("CmdExecutor.Execute RULE #2: unpaused job, the same job (user,domain,uid) was already running, done waiting, other job finished, resuming...");
                    }

                    // The job was registered inside the wait loop, in the same lock as the check.
                }

                // rule 3: if its a process created job, skip if the process is already tracked because we already executed the job for it
                if (commandLineJob.EventType == EventType.ProcessCreated && executionData.AlreadyTracked)
                {
                    lock (Locker)
                    {
                        _logManager.WriteInfo("CmdExecutor.Execute RULE #3: skipped process created job, the same process already exists, returning");
                        return;
                    }
                }

                // The value is cast to int before it is multiplied by 1000, so a delay of 5 gives
                // a 5000 ms sleep. The debug line above logs that product in milliseconds.
                if (commandLineJob.DelayInSeconds != null && commandLineJob.DelayInSeconds > 0)
                {
                    _logManager.WriteDebug("CmdExecutor.Execute thread.sleep commandLineJob.DelayInSeconds=" +  commandLineJob.DelayInSeconds * 1000);
                    Thread.Sleep((int)commandLineJob.DelayInSeconds * 1000);
                }

                // A global delay from settings, applied to every job after the job's own delay.
                if (_settingsManager.JobDelayInMs > 0)
                {
                    _logManager.WriteDebug("CmdExecutor.Execute thread.sleep _settingsManager.JobDelayInMs=" + _settingsManager.JobDelayInMs );
                    Thread.Sleep(_settingsManager.JobDelayInMs);
                }

                // Exes run one after another on this thread, each to completion before the next
                // starts. Args are matched by index: with three exes and one arg string, the
                // second and third exes get "", and any extra args are ignored.
                for (int i = 0; i < commandLineJob.CommandLineExe.Count; i++)
                {
                    string cmdExe = commandLineJob.CommandLineExe[i];
                    string cmdArgs = i < commandLineJob.CommandLineArgs.Count ? commandLineJob.CommandLineArgs[i] : "";

                    try
                    {
                        BrisaTec.ProfileUnity.Client.Framework.Diagnostic.ProcessResult processResult;
                        // Zero calls CreateProcessRegular; any other id calls
                        // CreateProcessInSession with that id.
                        if (executionData.SessionId == 0)
                        {
                            processResult = BrisaTec.ProfileUnity.Client.Framework.Diagnostic.CreateProcess.CreateProcessRegular(cmdExe, cmdArgs);
                        }
                        else
                        {
                            processResult = BrisaTec.ProfileUnity.Client.Framework.Diagnostic.CreateProcess.CreateProcessInSession(executionData.SessionId, cmdExe, cmdArgs);
                        }

                        lock (Locker)
                        {
                            _logManager.WriteDebug("");
                            _logManager.WriteInfo("CmdExecutor.Execute Completed");
                            _logManager.WriteDebug("   SessionId:         " + executionData.SessionId);
                            _logManager.WriteDebug("   User:              " + commandLineJob.User);
                            _logManager.WriteDebug("   EventType:         " + commandLineJob.EventType.ToString());
                            _logManager.WriteDebug("   Uid:               " + commandLineJob.Uid());
                            if (commandLineJob.IntervalInSeconds != null)
                            {
                                _logManager.WriteDebug("   IntervalInSeconds: " + commandLineJob.IntervalInSeconds);
                            }

                            if (!string.IsNullOrEmpty(commandLineJob.ProcessName))
                            {
                                _logManager.WriteDebug("   ProcessName        " + commandLineJob.ProcessName);
                            }

                            if (commandLineJob.DelayInSeconds != null)
                            {
                                _logManager.WriteDebug("   DelayInSeconds:    " + commandLineJob.DelayInSeconds);
                            }

                            _logManager.WriteDebug("   CommandLineExe:    " + cmdExe);
                            _logManager.WriteDebug("   CommandLineArgs:   " + cmdArgs);
                            // Output and error may be null, so they are coalesced to "" before
                            // trimming.
                            _logManager.WriteDebug("   Output:            " + (processResult.Output ?? "").Trim());
                            _logManager.WriteDebug("   Error:             " + (processResult.Error ?? "").Trim());
                            _logManager.WriteDebug("   ExitCode:          " + processResult.ExitCode);
                            _logManager.WriteDebug("");
                        }
                    }
                    catch (Exception e)
                    {
                        lock (Locker)
                        {
                            _logManager.WriteError("CmdExecutor.Execute Exception");
                            _logManager.WriteError(e);
                            _logManager.WriteError("   SessionId:         " + executionData.SessionId);
                            _logManager.WriteError("   User:              " + commandLineJob.User);
                            _logManager.WriteError("   EventType:         " + commandLineJob.EventType.ToString());
                            _logManager.WriteDebug("   Uid:               " + commandLineJob.Uid());
                            _logManager.WriteError("   CommandLineExe:    " + cmdExe);
                            _logManager.WriteError("   CommandLineArgs:   " + cmdArgs);
                            _logManager.WriteError("   IntervalInSeconds: " + commandLineJob.IntervalInSeconds);
                            _logManager.WriteError("   DelayInSeconds:    " + commandLineJob.DelayInSeconds);
                            _logManager.WriteDebug("");
                        }
                        // Rethrowing ends the loop, so later exes in the list do not run. The
                        // finally block still unregisters the job.
                        throw;
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns of the three rules and the
                // rethrow. It removes the job only if it is still present.
                lock (RunningJobs)
                {
                    if (RunningJobs.Contains(commandLineJob))
                    {
                        RunningJobs.RemoveAll(x => x == commandLineJob);
                    }
                }
            }
        }


        /// <summary>
        /// Deletes the given file if it exists. A null path or a missing file only logs and
        /// returns. A failed delete is logged as a warning and swallowed, so the caller never sees
        /// an exception.
        /// </summary>
        private void RemoveJobSourceFile(string jobSourceFile)
        {
            // try to delete the source job file
            try
            {
                if (jobSourceFile == null)
                {
                    _logManager.WriteDebug("jobSourceFile is null, done");
                    return;
                }
                if (!System.IO.File.Exists(jobSourceFile))
                {
                    _logManager.WriteWarning("jobSourceFile does not exist, done");
                    return;
                }

                if (System.IO.File.Exists(jobSourceFile))
                {
                    _logManager.WriteDebug("deleting jobSourceFile");
                    System.IO.File.Delete(jobSourceFile);
                }
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("failed to remove jobSourceFile " + e.GetType().Name + " " + e.Message + ", continuing");
            }
        }

        /// <summary>
        /// Builds this job's key with GetUserDomainUid and compares it to each running job's key
        /// using string Equals, which is ordinal and case-sensitive.
        /// </summary>
        private bool IsJobWithSameUserDomainUidAlreadyRunning(CommandLineJob commandLineJob)
        {
            string userDomainUid = CommandLineJob.GetUserDomainUid(commandLineJob);

            lock (RunningJobs)
            {
                // determine if we already have an identical job running
                foreach (CommandLineJob runningJob in RunningJobs)
                {
                    string runningJobUserDomainUid = CommandLineJob.GetUserDomainUid(runningJob);
                    if (userDomainUid.Equals(runningJobUserDomainUid))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Delegates the comparison to CommandLineJob.IsSameUserDomainExeArgs against each running
        /// job and stops at the first match.
        /// </summary>
        private bool IsJobWithSameUserDomainExeArgsAlreadyRunning(CommandLineJob commandLineJob)
        {
            // determine if we already have an identical job running

            lock (RunningJobs)
            {
                foreach (CommandLineJob runningJob in RunningJobs)
                {
                    if (commandLineJob.IsSameUserDomainExeArgs(runningJob))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Written without Locker, so these lines can interleave with other executions' output.
        /// </summary>
        private void LogJobInfo(CommandLineJob commandLineJob, ExecutionData executionData)
        {
            _logManager.WriteInfo("CmdExecutor.JobInfo");
            _logManager.WriteInfo("   SessionId:         " + executionData.SessionId);
            _logManager.WriteInfo("   AlreadyTracked:    " + executionData.AlreadyTracked);
            _logManager.WriteInfo("   User:              " + commandLineJob.User);
            _logManager.WriteInfo("   EventType:         " + commandLineJob.EventType.ToString());
            _logManager.WriteInfo("   Uid:               " + commandLineJob.Uid());
            if (!string.IsNullOrEmpty(commandLineJob.ProcessName))
            {
                _logManager.WriteInfo("   ProcessName        " + commandLineJob.ProcessName);
            }

            var cmdExeConcat = "";
            // Joins the entries with no separator, so ["a.exe","b.exe"] logs as "a.exeb.exe"; the
            // args are joined the same way below.
            cmdExeConcat = commandLineJob.CommandLineExe.Aggregate(cmdExeConcat, (current, s) => current + s);
            _logManager.WriteInfo("   CommandLineExe:    " + cmdExeConcat);

            var args = "";
            args = commandLineJob.CommandLineArgs.Aggregate(args, (current, s) => current + s);
            _logManager.WriteInfo("   CommandLineArgs:   " + args);
        }
    }
}
