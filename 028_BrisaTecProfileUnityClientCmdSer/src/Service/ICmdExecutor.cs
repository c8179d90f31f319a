/*
 * Declares running one command-line job with its execution data, either synchronously or
 * asynchronously.
 */
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.CmdService.Model;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface ICmdExecutor
    {
        void ExecuteSynchronous(CommandLineJob commandLineJob, ExecutionData executionData);
        void ExecuteAsynchronous(CommandLineJob commandLineJob, ExecutionData executionData);
    }
}
