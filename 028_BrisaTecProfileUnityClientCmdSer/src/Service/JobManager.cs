using BrisaTec.ProfileUnity.Client.CmdService.Model;
using EventType = BrisaTec.ProfileUnity.Client.Common.CmdService.EventType;
using JobType = BrisaTec.ProfileUnity.Client.Common.CmdService.JobType;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    /// <summary>
    /// Holds the jobs of the job files and reloads them whenever the files change, then raises
    /// DataChanged. A job file that can't be read is logged and its load leaves no jobs.
    /// </summary>
    internal class JobManager : IJobManager
    {
        private readonly IModelService _modelService;
        private readonly ILogManager _logManager;
        private readonly object _lock = new object();
        private List<CommandLineJob> _jobs = new List<CommandLineJob>();

        public JobManager(IModelService modelService, ILogManager logManager)
        {
            _modelService = modelService;
            _logManager = logManager;
        }

        public event EventHandler DataChanged;

        public void Load()
        {
            _logManager.WriteDebug("JobManager.Load");
            Reload();
            // Subscribed after the first read, so Load itself never raises a reload.
            _modelService.CommandLineJobsChanged += OnCommandLineJobsChanged;
        }

        public void Unload()
        {
            _logManager.WriteDebug("JobManager.Unload");
            _modelService.CommandLineJobsChanged -= OnCommandLineJobsChanged;
            // After Unload, GetJobs returns empty lists until the next Load.
            lock (_lock) _jobs = new List<CommandLineJob>();
        }

        public List<CommandLineJob> GetJobs(EventType eventType, JobType jobType, string user)
        {
            // The user name must match exactly, case included; a null user matches only jobs with
            // a null user.
            return GetJobs(eventType, jobType).Where(x => x.User == user).ToList();
        }

        public List<CommandLineJob> GetJobs(EventType eventType, JobType jobType)
        {
            // A copy is made under the lock, so callers can iterate it while a reload swaps the
            // list.
            lock (_lock) return _jobs.Where(x => x.EventType == eventType && x.JobType == jobType).ToList();
        }

        private void Reload()
        {
            List<CommandLineJob> jobs;
            try
            {
                // A null result counts as no jobs.
                jobs = _modelService.GetCommandLineJobs() ?? new List<CommandLineJob>();
            }
            catch (Exception ex)
            {
                _logManager.WriteError("JobManager.Reload failed to read the job files: " + ex.Message);
                _logManager.WriteError(ex);
                // A failed read replaces the previous jobs with none rather than keeping them.
                jobs = new List<CommandLineJob>();
            }

            // The whole list is swapped at once, so readers see either the old list or the new
            // one, never a mix.
            lock (_lock) _jobs = jobs;
            _logManager.WriteInfo("JobManager.Reload loaded " + jobs.Count + " job(s)");
            foreach (var job in jobs)
                _logManager.WriteDebug($"   {job.EventType} {job.JobType} user:{job.User} interval:{job.IntervalInSeconds} exe:{string.Join(" ", job.CommandLineExe)} file:{job.SourceFile}");
        }

        private void OnCommandLineJobsChanged(object sender, EventArgs e)
        {
            _logManager.WriteInfo("JobManager job files changed, reloading");
            Reload();
            // DataChanged is raised even when the read failed, so listeners restart with an empty
            // list.
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
