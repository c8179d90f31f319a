/*
 * Declares loading and unloading jobs, a data-changed event, and job lookup by event and job type,
 * optionally narrowed to one user.
 */
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using System;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface IJobManager
    {
        event EventHandler DataChanged;
        void Load();
        void Unload();
        /// <summary>
        /// The full name is needed because both imported namespaces define CommandLineJob, so the
        /// short name would be ambiguous.
        /// </summary>
        List<BrisaTec.ProfileUnity.Client.CmdService.Model.CommandLineJob> GetJobs(EventType eventType, JobType jobType, string user);
        List<BrisaTec.ProfileUnity.Client.CmdService.Model.CommandLineJob> GetJobs(EventType eventType, JobType jobType);
    }
}
