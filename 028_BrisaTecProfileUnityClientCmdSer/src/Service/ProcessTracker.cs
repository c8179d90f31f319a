/*
 * Counts the running instances, per session, of the processes that trigger jobs watch, so a caller
 * can tell a repeat start from a first one. Load fills the name list from the ProcessCreated and
 * ProcessDestroyed trigger jobs and clears the counts. OnProcessChanged then ignores unlisted
 * names, raises the count on a creation and lowers it on a destruction. All state is static and
 * guarded by one lock, so every instance shares the same names and counts.
 */
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    internal class ProcessTracker : IProcessTracker
    {
        private readonly IJobManager _jobManager;
        private readonly ILogManager _logManager;

        private static readonly object Locker = new object();
        /// <summary>
        /// Key is the session id digits followed by the lowercased process name, so session 2 and
        /// "Notepad.exe" give "2notepad.exe". The value is the number of live instances.
        /// </summary>
        private static readonly Dictionary<string, int> SessionProcesses = new Dictionary<string, int>();
        private static readonly List<string> RelevantProcessNames = new List<string>();

        public ProcessTracker(ILogManager logManager, IJobManager jobManager)
        {
            _logManager = logManager;
            _jobManager = jobManager;
        }

        /// <summary>
        /// Returns true only for a creation of a name that already has a live count in that
        /// session. A first creation, any destruction and any unlisted name return false.
        /// </summary>
        public bool OnProcessChanged(ProcessChange processChange)
        {
            string processName = processChange.Name.ToLowerInvariant();
            string sessionProcess = processChange.SessionId.ToString() + processName;

            lock (Locker)
            {
                // The list holds names as the jobs give them, so the lookup of the lowercased
                // name ignores case.
                if (!RelevantProcessNames.Contains(processName, StringComparer.OrdinalIgnoreCase))
                    return false;
            }

            if (processChange.Type == ProcessChangeType.Created)
                return AddToSessionProcesses(sessionProcess);

            if (processChange.Type == ProcessChangeType.Destroyed)
                RemoveFromSessionProcess(sessionProcess);

            return false;
        }

        public void Load()
        {
            lock (Locker)
            {
                IEnumerable<string> createdTriggerProcessNames = _jobManager.GetJobs(EventType.ProcessCreated, JobType.Trigger).Select(x => x.ProcessName);
                IEnumerable<string> destroyedTriggerProcessNames = _jobManager.GetJobs(EventType.ProcessDestroyed, JobType.Trigger).Select(x => x.ProcessName);

                IEnumerable<string> relevantProcessNames = createdTriggerProcessNames.Union(destroyedTriggerProcessNames).Distinct();

                RelevantProcessNames.Clear();
                RelevantProcessNames.AddRange(relevantProcessNames);

                // Counts restart empty, so processes already running are not counted, and their
                // later destruction finds no entry and is ignored.
                SessionProcesses.Clear();
            }

            LogRelevantProcessNames();
        }

        private bool AddToSessionProcesses(string sessionProcess)
        {
            lock (Locker)
            {
                if (SessionProcesses.ContainsKey(sessionProcess))
                {
                    // Example: count 1 becomes 2, and true signals a second instance in that
                    // session.
                    SessionProcesses[sessionProcess] = SessionProcesses[sessionProcess] + 1;
                    return true;
                }

                // The first instance seen in the session returns false.
                SessionProcesses.Add(sessionProcess, 1);
                return false;
            }
        }

        private void RemoveFromSessionProcess(string sessionProcess)
        {
            lock (Locker)
            {
                if (SessionProcesses.ContainsKey(sessionProcess))
                {
                    SessionProcesses[sessionProcess] = SessionProcesses[sessionProcess] - 1;

                    // The entry is removed at zero, so a later creation counts as a first instance
                    // again.
                    if (SessionProcesses[sessionProcess] <= 0)
                        SessionProcesses.Remove(sessionProcess);
                }
            }
        }

        private void LogRelevantProcessNames()
        {
            lock (Locker)
            {
                _logManager.WriteDebug("ProcessTracker.LogRelevantProcessNames =");
                foreach (string relevantProcessName in RelevantProcessNames)
                    _logManager.WriteDebug("   " + relevantProcessName);
            }
        }
    }
}
