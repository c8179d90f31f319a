/*
 * Immutable pair of a session switch reason and a session id, handed to IService.OnSessionChange
 * by both the console and the service runner.
 */
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    public class SessionChangeEventArgs
    {
        public SessionChangeEventArgs(SessionSwitchReason reason, int id)
        {
            Reason = reason;
            SessionId = id;
        }

        public SessionSwitchReason Reason { get; }
        public int SessionId { get; }
    }
}
