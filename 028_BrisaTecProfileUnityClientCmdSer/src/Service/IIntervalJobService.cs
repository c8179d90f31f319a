/*
 * Declares starting a job with execution data, stopping one job, and a parameterless Stop.
 */
using BrisaTec.ProfileUnity.Client.CmdService.Model;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface IIntervalJobService
    {
        void Start(CommandLineJob commandLineJob, ExecutionData executionData);
        void Stop(CommandLineJob commandLineJob);
        void Stop();
    }
}
