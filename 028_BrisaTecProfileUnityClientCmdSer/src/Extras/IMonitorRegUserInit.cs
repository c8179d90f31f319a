/*
 * Declares a monitor driven only by a Start call and a matching Stop call.
 */
using System.IO.Pipes;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Common;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface IMonitorRegUserInit
    {
        void Start();

        void Stop();
    }
}
