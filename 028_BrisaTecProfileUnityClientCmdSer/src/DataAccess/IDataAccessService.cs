/*
 * Declares a contract that returns and accepts a list of CommandLineJob values and raises an event
 * when that list changes.
 */
using System;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.CmdService;

namespace BrisaTec.ProfileUnity.Client.CmdService.DataAccess
{
    interface IDataAccessService
    {
        event EventHandler CommandLineJobsChanged;
        List<CommandLineJob> GetCommandLineJobs();
        void SaveCommandLineJobs(List<CommandLineJob> data);
    }
}
