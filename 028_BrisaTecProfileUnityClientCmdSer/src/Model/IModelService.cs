/*
 * Declares get, save and changed-event members over this namespace's CommandLineJob, which
 * outranks the imported type.
 */
using System;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.CmdService;


namespace BrisaTec.ProfileUnity.Client.CmdService.Model
{
    interface IModelService
    {
        event EventHandler CommandLineJobsChanged;
        List<CommandLineJob> GetCommandLineJobs();
        void SaveCommandLineJobs(List<CommandLineJob> model);
    }
}
