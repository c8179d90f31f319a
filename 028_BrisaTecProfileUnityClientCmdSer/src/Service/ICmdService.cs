/*
 * Extends IService with a settable ServiceRunnerAsWindowsService reference.
 */
using BrisaTec.ProfileUnity.Client.CmdService.Framework;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface ICmdService : IService
    {
        ServiceRunnerAsWindowsService Service { get; set; }
    }
}
