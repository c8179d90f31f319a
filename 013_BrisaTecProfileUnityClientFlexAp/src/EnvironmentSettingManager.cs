/*
 * Gathers facts about the machine, the signed-on user and the related services into one immutable
 * EnvironmentSetting snapshot. Load queries the computer info and the ProuNetClient, Brisatec
 * container and Photon agent services, works out the session lock, builds the snapshot, writes it
 * to the debug log and returns it. GetSessionLock makes the lock follow the cloaking flag only
 * when the current user matches the client service's user, and forces it on otherwise. The
 * snapshot holds no link back to the services, so later changes on the machine are not seen until
 * Load is called again.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    /// <summary>
    /// Every dependency comes in through the constructor and is only read afterwards, so Load can
    /// be called any number of times and each call queries the services afresh.
    /// </summary>
    public class EnvironmentSettingManager : IEnvironmentSettingManager
    {
        readonly IComputerInfo _computerInfo;
        readonly ILogManager _logManager;
        readonly IBrisatecContainerService _brisatecContainerService;
        readonly IPhotonAgentService _photonAgentService;
        readonly IProuNetClientService _prouNetClientService;

        public EnvironmentSettingManager(IComputerInfo computerInfo, ILogManager logManager, 
                    IBrisatecContainerService brisatecContainerService, IPhotonAgentService photonAgentService, IProuNetClientService prouNetClientService)
        {
            _computerInfo = computerInfo;
            _logManager = logManager;
            _brisatecContainerService = brisatecContainerService;
            _photonAgentService = photonAgentService;
            _prouNetClientService = prouNetClientService;
        }

        /// <summary>
        /// On multi-user system, some Framework function communicate to ProfileUnity App via
        /// subject-observer-pattern, must adopt Global Namespace in Mutex and Semaphore in order to
        /// cross Sessions on multi-user environment
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        public virtual EnvironmentSetting Load(bool enableCloaking)
        {
            var isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            // Computed once and reused both for the lock decision and for the snapshot, so the
            // logged IsUserSameAsClientService always matches the value the lock was derived from.
            var isSameAsClientService = _prouNetClientService.IsUserSameAsService();
            var sessionLock = GetSessionLock(enableCloaking, isMultiUserEnv, isSameAsClientService);

            // Arguments are positional and six of them are bool, so their order must match the
            // EnvironmentSetting constructor exactly; swapping two still compiles but silently
            // mislabels the fields.
            var result = new EnvironmentSetting(
                            isMultiUserEnv, 
                            _prouNetClientService.IsInstalled(),
                            isSameAsClientService,
                            Process.GetCurrentProcess().SessionId,
                            _brisatecContainerService.IsRunning(),
                            _photonAgentService.IsInstalled(),
                            sessionLock
                        );
            // Logged before returning, so the debug log shows exactly the values the caller
            // received.
            result.PrintTo(_logManager);               
            return result;
        }

        /// <summary>
        /// If the signed-on user is the same as ProuNetClientService, the session lock
        /// follows enableCloaking. Otherwise the session lock is always true.
        /// </summary>
        [Log(Args = true)]
        protected virtual bool GetSessionLock(bool enableCloaking, bool isMultiUserEnv, bool isUserSameAsClientService)
        {
            // Example: same user with enableCloaking false gives false, same user with
            // enableCloaking true gives true, and a different user gives true whatever
            // enableCloaking is.
            if (isUserSameAsClientService)
            {
                _logManager.WriteDebug($"isUserSameAsClientService is true, sessionLock = enableCloaking ({enableCloaking})");
                return enableCloaking;
            }
            else
            {
                _logManager.WriteDebug($"isUserSameAsClientService is false, sessionLock = true");
                return true;
            }           
        }
    }

    /// <summary>
    /// on multi-user system, some Framework function communicate to ProfileUnity App via
    /// a subjective-observer pattern, must adopt Global Namespace in Mutex and Semaphore in order to
    /// cross Sessions on multi-user environment
    /// </summary>
    public class EnvironmentSetting
    {
        /// <summary>
        /// All fields are readonly and set only in the constructor, so a snapshot cannot change
        /// after Load builds it.
        /// </summary>
        public readonly bool IsClientServiceInstalled;
        public readonly bool IsContainerServiceRunning;
        public readonly bool IsMultiUserEnv;
        public readonly bool IsPhotonAgentServiceInstalled;
        public readonly bool IsUserSameAsClientService;
        public readonly int SessionId;
        public readonly bool SessionLock;

        public EnvironmentSetting(bool isMultiUserEnv, bool isClientServiceInstalled, 
                    bool isUserSameAsClientService, int sessionId, bool isContainerServiceRunning, 
                    bool isPhotonAgentServiceInstalled, bool sessionLock)
        {
            IsMultiUserEnv = isMultiUserEnv;
            IsClientServiceInstalled = isClientServiceInstalled;
            IsUserSameAsClientService = isUserSameAsClientService;
            SessionId = sessionId;
            IsContainerServiceRunning = isContainerServiceRunning;
            IsPhotonAgentServiceInstalled = isPhotonAgentServiceInstalled;
            SessionLock = sessionLock;
        }

        public void PrintTo(ILogManager logManager)
        {
            // Each field goes on its own debug line with padded labels so the values line up in
            // the log.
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
