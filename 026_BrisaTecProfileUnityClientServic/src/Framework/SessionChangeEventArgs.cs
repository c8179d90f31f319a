/*
 * Carries a session switch reason and session id from either runner to IService.OnSessionChange.
 */
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Service.Framework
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
