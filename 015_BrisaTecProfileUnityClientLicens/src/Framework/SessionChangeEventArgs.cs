/*
 * Immutable pair of a session-switch reason and a session id, passed to IService.OnSessionChange
 * and set only in the constructor.
 */
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.License.Service.Framework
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
