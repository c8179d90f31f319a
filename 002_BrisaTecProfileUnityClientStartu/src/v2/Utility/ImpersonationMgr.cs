using System;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    /// <summary>
    /// Runs an action under the account of a running process (e.g. lsass, which runs as SYSTEM).
    /// </summary>
    internal class ImpersonationMgr
    {
        public void RunImpersonated(string processName, string accountName, int sessionId, ILogManager logManager, Action action)
        {
            CreateProcess.DuplicateTokenAndEnv(processName, out var token, out var env);
            try
            {
                // The session id is set before the identity is built, so the impersonated token
                // carries the target session.
                CreateProcess.SetTokenSessionId(token, sessionId);
                using (var identity = new WindowsIdentity(token))
                using (identity.Impersonate())
                {
                    // A different account name is only logged here; nothing stops the action from
                    // running under it.
                    logManager.WriteDebug($"impersonating {identity.Name} (expected {accountName}) from {processName}");
                    action();
                }
            }
            finally
            {
                // Runs even if the action throws. The using blocks have already reverted
                // impersonation, so the token is closed only after use.
                CreateProcess.DestroyEnvironmentBlock(env, out _);
                CreateProcess.CloseHandle(token, out _);
            }
        }
    }
}
