/*
 * Builds an EnvironmentSetting by querying the computer info, the client service, the container
 * service and the agent service, and derives the session-lock flag from the cloaking option. Load
 * computes the multi-user flag and the user-matches-service flag first because GetSessionLock
 * needs them. It then runs the remaining probes while constructing the setting, and logs the
 * result before returning it. GetSessionLock is protected and virtual, so a subclass can replace
 * the lock rule without touching Load.
 */
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    class EnvironmentSettingManager : IEnvironmentSettingManager
    {
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IPhotonAgentService _photonAgentService;
        private readonly IProuNetClientService _prouNetClientService;

        public EnvironmentSettingManager(
            IComputerInfo computerInfo,
            ILogManager logManager,
            IBrisatecContainerService brisatecContainerService,
            IPhotonAgentService photonAgentService,
            IProuNetClientService prouNetClientService
            )
        {
            _computerInfo = computerInfo;
            _logManager = logManager;
            _brisatecContainerService = brisatecContainerService;
            _photonAgentService = photonAgentService;
            _prouNetClientService = prouNetClientService;
        }

        [Log(Level = MessageLevel.Info)]
        public virtual EnvironmentSetting Load(bool enableCloaking)
        {
            // The multi-user flag comes from whether the Remote Desktop Services role is
            // installed, not from how many users are signed in.
            var isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            // This is queried once and reused both for the lock decision and for the stored field,
            // so the two always agree.
            var isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();
            var sessionLock = GetSessionLock(enableCloaking, isMultiUserEnv, isUserSameAsClientService);

            // The remaining probes are evaluated in argument order: client service installed,
            // current process session, container service running, agent service installed.
            var environmentSetting = new EnvironmentSetting(
                isMultiUserEnv,
                _prouNetClientService.IsInstalled(),
                isUserSameAsClientService,
                System.Diagnostics.Process.GetCurrentProcess().SessionId,
                _brisatecContainerService.IsRunning(),
                _photonAgentService.IsInstalled(),
                sessionLock);

            environmentSetting.PrintTo(_logManager);

            return environmentSetting;
        }

        /*
         * Single user environment - Windows client pc
         *      isUserSameAsClientService:  true
         *      sessionLock:                enableCloaking
         *      
         * Multi user environment - VDI
         *       isUserSameAsClientService: true
         *       sessionLock:               enableCloaking
         *       
         *       OR
         *       
         *       isUserSameAsClientService: false
         *       sessionLock:               true    
         * 
         */
        [Log(Args = true)]
        protected virtual bool GetSessionLock(bool enableCloaking, bool isMultiUserEnv, bool isUserSameAsClientService)
        {
            // The result depends only on isUserSameAsClientService and enableCloaking, and any
            // user other than the service user is locked. Example: a different user with
            // enableCloaking false gives true, while the same user with enableCloaking false gives
            // false.
            if (isUserSameAsClientService)
            {
                _logManager.WriteDebug($"isUserSameAsClientService is true, sessionLock = enableCloaking ({enableCloaking})");
                return enableCloaking;
            }
            else
            {
                _logManager.WriteDebug("isUserSameAsClientService is false, sessionLock = true");
                return true;
            }
        }
    }
}
