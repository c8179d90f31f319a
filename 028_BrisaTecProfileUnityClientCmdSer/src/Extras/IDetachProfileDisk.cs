/*
 * Declares a profile disk detach run for one session, user token, environment block and delay, a
 * wait call taking a status callback, and a busy check.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Framework;
using System;
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface IDetachProfileDisk
    {
        bool ForceStopWaitingForProcesses { set; }

        void Run(int sessionId, string userName, IntPtr userToken, IntPtr environmentBlock, int detachProfileDiskDelay);
        void WaitForDetachProfileDisk(Action<int> setStatusToStopPending);
        bool InProgress();
    }
}
