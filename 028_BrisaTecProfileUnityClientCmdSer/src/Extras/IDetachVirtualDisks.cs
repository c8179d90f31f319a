/*
 * Declares a per-session virtual disk detach run and a check whether it is busy.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface IDetachVirtualDisks
    {
        void Run(int sessionId, string userName, IntPtr userToken, IntPtr environmentBlock);
        bool InProgress();
    }
}
