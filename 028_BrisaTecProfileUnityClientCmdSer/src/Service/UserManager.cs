/*
 * Keeps a table from session id to user name, plus a duplicated user token and environment block
 * for that session. Load fills the table from the sessions found among running processes, then
 * adds session 0 for the name the client service reports, or "system" when it reports none.
 * AddMissingSessions later rescans, adding new sessions and replacing those whose user changed.
 * Replacing or removing an entry goes through ReleaseHandles, so the old entry's native handles
 * are closed before it is dropped. Lookups of a session not in the table fall back to asking the
 * user utility.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    /// <summary>
    /// Both handles are zero for session 0 and whenever ReleaseHandles has run on the entry.
    /// </summary>
    public class SessionData
    {
        public Int32 SessionId;
        public string User;
        public IntPtr UserToken;
        public IntPtr EnvironmentBock;
    }

    internal class UserManager : IUserManager
    {
        /// <summary>
        /// Accessed without any lock.
        /// </summary>
        private readonly Dictionary<int, SessionData> _data = new Dictionary<int, SessionData>();
        private readonly ILogManager _logManager;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly IUserUtility _userUtility;

        public UserManager(ILogManager logManager, IUserUtility userUtility, IProuNetClientService prouNetClientService)
        {
            _logManager = logManager;
            _userUtility = userUtility;
            _prouNetClientService = prouNetClientService;
        }

        public void Load()
        {
            _logManager.WriteDebug("UserManager.Load begin");

            List<KeyValuePair<int, string>> sessionIdsAndUsernames = FindLoggedOnSessions("UserManager.Load");

            foreach (KeyValuePair<int, string> sessionIdAndUserName in sessionIdsAndUsernames)
                AddUser(sessionIdAndUserName.Key, sessionIdAndUserName.Value);

            _logManager.WriteDebug("UserManager.Load step 3 added users");
            LogUsers();

            string username = _prouNetClientService.GetUsername();

            if (!string.IsNullOrEmpty(username))
            {
                _logManager.WriteDebug("UserManager.Load adding sessionid:0 user:" + username.ToLowerInvariant());
                AddUser(0, username.ToLowerInvariant());
            }
            else
            {
                _logManager.WriteDebug("UserManager.Load adding sessionid:0 user:system");
                AddUser(0, "system");
            }

            _logManager.WriteDebug("UserManager.Load step 4 added final users");
            LogUsers();

            _logManager.WriteDebug("UserManager.Load end");
        }

        /// <summary>
        /// Closes the native handles but leaves the entries in the table, now with zero handles.
        /// </summary>
        public void Unload()
        {
            foreach (KeyValuePair<int, SessionData> data in _data)
                ReleaseHandles(data.Value);
        }

        public void AddMissingSessions()
        {
            _logManager.WriteDebug("UserManager.AddMissingSessions begin");

            int added = 0;
            int replaced = 0;
            List<KeyValuePair<int, string>> sessionIdsAndUsernames = FindLoggedOnSessions("UserManager.AddMissingSessions");

            foreach (KeyValuePair<int, string> sessionIdAndUserName in sessionIdsAndUsernames)
            {
                int sessionid = sessionIdAndUserName.Key;
                string username = sessionIdAndUserName.Value;

                // Names are compared ignoring case. Sessions that no longer appear in the scan are
                // not removed here.
                if (_data.ContainsKey(sessionid))
                {
                    string storedUser = _data[sessionid].User;
                    if (!string.Equals(storedUser, username, StringComparison.OrdinalIgnoreCase))
                    {
                        _logManager.WriteWarning($"UserManager.AddMissingSessions sessionid:{sessionid} stored user:{storedUser} differs from actual user:{username}, replacing");

                        AddUser(sessionid, username);
                        replaced += 1;
                    }
                }
                else
                {
                    AddUser(sessionid, username);
                    added += 1;
                }
            }

            if (added + replaced > 0)
                LogUsers();

            _logManager.WriteDebug($"UserManager.AddMissingSessions end, added {added} session(s), replaced {replaced} session(s)");
        }

        /// <summary>
        /// An existing entry for the session is released and dropped first, so calling this twice
        /// for one session never leaves two sets of handles open.
        /// </summary>
        public SessionData AddUser(int sessionId, string user)
        {
            _logManager.WriteInfo($"UserManager.AddUser sessionid:{sessionId} user:{user}");

            if (_data.ContainsKey(sessionId))
            {
                SessionData existingSessionData = _data[sessionId];
                ReleaseHandles(existingSessionData);
                _data.Remove(sessionId);
            }

            IntPtr dupUserToken = IntPtr.Zero;
            IntPtr dupUserEnvironmentBlock = IntPtr.Zero;

            // Session 0 skips duplication, so its entry always has zero handles.
            if (sessionId != 0)
            {
                _logManager.WriteDebug($"UserManager.AddUser sessionid:{sessionId} user:{user} attempting to duplicate token");

                try
                {
                    CreateProcess.DuplicateTokenAndEnv(sessionId, ref dupUserToken, ref dupUserEnvironmentBlock);
                    CreateProcess.SetTokenSessionId(dupUserToken, 0);
                }
                catch (Exception ex)
                {
                    // A failure is only logged and the entry is still added with whatever handles
                    // the calls left, so callers must allow for zero handles.
                    _logManager.WriteWarning($"UserManager.AddUser sessionid:{sessionId} user:{user} failed to duplicate token: {ex.Message}");
                }
            }

            SessionData sessionData = new SessionData() { SessionId = sessionId, User = user, UserToken = dupUserToken, EnvironmentBock = dupUserEnvironmentBlock };

            _data.Add(sessionId, sessionData);

            return sessionData;
        }

        public void RemoveUser(int sessionId)
        {
            if (_data.ContainsKey(sessionId))
            {
                SessionData sessionData = _data[sessionId];

                _logManager.WriteInfo($"UserManager.RemoveUser sessionid:{sessionId} user:{sessionData.User}");

                ReleaseHandles(sessionData);

                _data.Remove(sessionId);
            }
        }

        /// <summary>
        /// Each field is zeroed even when closing it fails, so a second call on the same entry does
        /// not close the same handle again.
        /// </summary>
        private void ReleaseHandles(SessionData sessionData)
        {
            if (sessionData.UserToken != IntPtr.Zero)
            {
                if (!CreateProcess.CloseHandle(sessionData.UserToken, out int lastError))
                {
                    _logManager.WriteWarning($"UserManager.ReleaseHandles sessionid:{sessionData.SessionId} user:{sessionData.User} failed to close user token 0x{sessionData.UserToken.ToInt64():X}, win32 error {lastError}");
                }
                sessionData.UserToken = IntPtr.Zero; // always zero regardless of result above
            }

            if (sessionData.EnvironmentBock != IntPtr.Zero)
            {
                if (!CreateProcess.DestroyEnvironmentBlock(sessionData.EnvironmentBock, out int lastError))
                {
                    _logManager.WriteWarning($"UserManager.ReleaseHandles sessionid:{sessionData.SessionId} user:{sessionData.User} failed to destroy environment block 0x{sessionData.EnvironmentBock.ToInt64():X}, win32 error {lastError}");
                }
                sessionData.EnvironmentBock = IntPtr.Zero; // always zero regardless of result above
            }
        }

        /// <summary>
        /// Asks the user utility directly, turning null into "" and lowercasing the result.
        /// </summary>
        public string GetActualUser(int sessionId)
        {
            string user = _userUtility.GetUsernameBySessionId(sessionId) ?? "";

            user = user.ToLowerInvariant();

            return user;
        }

        /// <summary>
        /// Prefers the stored name and falls back to a live lookup; the looked-up name is not added
        /// to the table.
        /// </summary>
        public string GetStoredUser(int sessionId)
        {
            string user;

            if (_data.ContainsKey(sessionId))
            {
                user = _data[sessionId].User;
            }
            else
            {
                user = GetActualUser(sessionId);
            }

            user = user.ToLowerInvariant();

            return user;
        }

        public Dictionary<int, string> GetSessionIdsAndUsers()
        {
            // A copy, so later table changes do not affect the returned dictionary.
            Dictionary<int, string> sessionIdsAndUsers = _data.ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value.User);
            return sessionIdsAndUsers;
        }

        public SessionData GetSessionData(int sessionId)
        {
            // Null when the session has no entry.
            return _data.ContainsKey(sessionId) ? _data[sessionId] : null;
        }

        #region Private Functions

        /// <summary>
        /// Collects the distinct non-zero session ids of all running processes, looks up each
        /// session's user, and drops null names and the three service accounts. Example: processes
        /// in sessions 0, 1, 1 and 2, with session 2 reporting "Local Service", yield only session
        /// 1 with its name lowercased.
        /// </summary>
        private List<KeyValuePair<int, string>> FindLoggedOnSessions(string logPrefix)
        {
            Process[] processesOnMachine = Process.GetProcesses();

            var sessionDatas = processesOnMachine.Select(x => x.SessionId).Where(x => x != 0).Distinct().Select(x => new { sessionid = x, username = _userUtility.GetUsernameBySessionId(x) }).ToList();
            _logManager.WriteDebug($"{logPrefix} step 1 initially gathered users");
            sessionDatas.ForEach(x => _logManager.WriteDebug($"   sessionid:{x.sessionid} user:{x.username}"));

            // Compared in lowercase, so "SYSTEM" is dropped as well.
            var loggedInSessionData = sessionDatas.Where(x => x.username != null && x.username.ToLowerInvariant() != "system" &&
                          x.username.ToLowerInvariant() != "network service" &&
                          x.username.ToLowerInvariant() != "local service").Select(x => new { x.sessionid, username = x.username.ToLowerInvariant() }).ToList();

            _logManager.WriteDebug($"{logPrefix} step 2 scrubbed users");
            loggedInSessionData.ForEach(x => _logManager.WriteDebug($"   sessionid:{x.sessionid} user:{x.username}"));

            List<KeyValuePair<int, string>> sessionIdsAndUsernames = loggedInSessionData.Select(x => new KeyValuePair<int, string>(x.sessionid, x.username)).ToList();

            return sessionIdsAndUsernames;
        }

        private void LogUsers()
        {
            _logManager.WriteDebug("UserManager.LogUsers");

            foreach (KeyValuePair<int, SessionData> data in _data)
                _logManager.WriteDebug($"   sessionid:{data.Key} user:{data.Value.User}");
        }

        #endregion
    }
}
