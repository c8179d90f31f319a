/*
 * Declares tracking of users by session ID: load and unload, add or remove a session's user, fill
 * in missing sessions, and read either the actual or the stored user.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface IUserManager
    {
        Dictionary<int, string> GetSessionIdsAndUsers();
        SessionData GetSessionData(int sessionId);
        void Load();
        void Unload();
        void AddMissingSessions();
        SessionData AddUser(int sessionId, string user);
        void RemoveUser(int sessionId);
        string GetActualUser(int sessionId);
        string GetStoredUser(int sessionId);
    }
}
