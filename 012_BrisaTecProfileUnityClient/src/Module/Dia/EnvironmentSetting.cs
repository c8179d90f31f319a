/*
 * Holds the environment facts gathered by EnvironmentSettingManager.Load as read-only fields and
 * writes each of them to the debug log on request.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    public class EnvironmentSetting
    {
        public readonly bool IsClientServiceInstalled;
        public readonly bool IsContainerServiceRunning;
        public readonly bool IsMultiUserEnv;

        public readonly bool IsPhotonAgentServiceInstalled;
        public readonly bool IsUserSameAsClientService;
        /// <summary>
        /// Filled from Process.GetCurrentProcess().SessionId in Load, so it is the session of the
        /// process that built the setting.
        /// </summary>
        public readonly int SessionId;
        /// <summary>
        /// Computed by GetSessionLock: it equals enableCloaking when the user matches the client
        /// service, and true otherwise.
        /// </summary>
        public readonly bool SessionLock;

        /// <summary>
        /// The parameter order differs from the field declaration order, so positional callers must
        /// follow this signature, with the multi-user flag first and the session lock last.
        /// </summary>
        public EnvironmentSetting(bool isMultiUserEnv,
            bool isClientServiceInstalled,
            bool isUserSameAsClientService,
            int sessionId,
            bool isContainerServiceRunning,
            bool isPhotonAgentServiceInstalled,
            bool sessionLock)
        {
            IsMultiUserEnv = isMultiUserEnv;
            IsClientServiceInstalled = isClientServiceInstalled;
            IsUserSameAsClientService = isUserSameAsClientService;
            SessionId = sessionId;
            IsContainerServiceRunning = isContainerServiceRunning;
            IsPhotonAgentServiceInstalled = isPhotonAgentServiceInstalled;
            SessionLock = sessionLock;
        }

        /// <summary>
        /// Writes one debug line per field in alphabetical field order, not constructor order, with
        /// the names padded so the values line up.
        /// </summary>
        public void PrintTo(ILogManager logManager)
        {
            logManager.WriteDebug($"IsClientServiceInstalled      : {IsClientServiceInstalled}");
            logManager.WriteDebug($"IsContainerServiceRunning     : {IsContainerServiceRunning}");
            logManager.WriteDebug($"IsMultiUserEnv                : {IsMultiUserEnv}");
            logManager.WriteDebug($"IsPhotonAgentServiceInstalled : {IsPhotonAgentServiceInstalled}");
            logManager.WriteDebug($"IsUserSameAsClientService     : {IsUserSameAsClientService}");
            logManager.WriteDebug($"SessionId                     : {SessionId}");
            logManager.WriteDebug($"SessionLock                   : {SessionLock}");
        }
    }
}
