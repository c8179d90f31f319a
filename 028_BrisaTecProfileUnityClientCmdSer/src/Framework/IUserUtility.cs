/*
 * Declares a lookup from a session ID to that session's user name.
 */
namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    interface IUserUtility
    {
        string GetUsernameBySessionId(int sessionId);
    }
}
