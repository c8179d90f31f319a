/*
 * Runs the client's miscellaneous steps at logon and logoff by calling injected helpers in a fixed
 * order. At logon it always writes the misc registry entries first. On an initial logon it may
 * remove the delayed desktop switch timeout. It then runs the profile disk health check and the
 * VHD flex disk step. At logoff, LogoffPre runs only the flex disk step and LogoffPost may restore
 * the timeout. The same two guards decide both the remove and the restore: the Remote Desktop
 * Services role, and the setting or service-user check.
 */
using System.Collections.Generic;

using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;

namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal class MiscWork : IMiscWork
    {
        #region Fields

        private readonly IProfileDiskHealthCheck _profileDiskHealthCheck;
        private readonly IVhdFlexDisk _vhdFlexDisk;
        private readonly IDelayedDesktopSwitchTimeout _delayedDesktopSwitchTimeout;
        private readonly IAddMiscToRegistry _addMiscToRegistry;
        private readonly ISettingsManager _settingsManager;
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;
        private readonly IProuNetClientService _prouNetClientService;

        #endregion Fields

        #region Constructors

        public MiscWork(IProfileDiskHealthCheck profileDiskHealthCheck, IVhdFlexDisk vhdFlexDisk, IDelayedDesktopSwitchTimeout delayedDesktopSwitchTimeout, ISettingsManager settingsManager, IAddMiscToRegistry addMiscToRegistry, ILogManager logManager, IComputerInfo computerInfo, IProuNetClientService prouNetClientService)
        {
            _profileDiskHealthCheck = profileDiskHealthCheck;
            _vhdFlexDisk = vhdFlexDisk;
            _delayedDesktopSwitchTimeout = delayedDesktopSwitchTimeout;
            _addMiscToRegistry = addMiscToRegistry;
            _settingsManager = settingsManager;
            _computerInfo = computerInfo;
            _logManager = logManager;
            _prouNetClientService = prouNetClientService;
        }

        #endregion Constructors

        #region Methods

        [Log]
        public virtual void Logon(bool iniHasReleventRules)
        {
            // Runs before any check, so the misc registry entries are written on every logon,
            // initial or not.
            _addMiscToRegistry.Run();

            if (_settingsManager.InitialLogon)
            {
                var doTheSwitch = true;

                if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
                {
                    doTheSwitch = false;
                    _logManager.WriteDebug("IsRemoteDesktopServicesRoleInstalled == true, done");
                }

                // One branch covers two causes: the setting that disables this handling, and the
                // user being the same as the service user. The debug message only names the
                // setting.
                if (_settingsManager.DisableSplash_DontHandleDelayedDesktopSwitchTimeout || _prouNetClientService.IsUserSameAsService())
                {
                    doTheSwitch = false;
                    _logManager.WriteDebug("DisableSplash_DontHandleDelayedDesktopSwitchTimeout == true, done");
                }

                if (doTheSwitch)
                {
                    _delayedDesktopSwitchTimeout.Remove();
                }
            }

            // Comes before the flex disk step. If the health check finds a missing profile disk,
            // it ends the process, so _vhdFlexDisk.Run is never reached.
            _profileDiskHealthCheck.Run();
            _vhdFlexDisk.Run(iniHasReleventRules);
        }

        [Log]
        public virtual void LogoffPre(bool iniHasReleventRules)
        {
            _vhdFlexDisk.Run(iniHasReleventRules);
        }

        [Log]
        public virtual void LogoffPost()
        {
            // Unlike Logon, there is no InitialLogon check here. The restore is tried on every
            // logoff that passes the two guards below.
            var doTheRestore = true;

            if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
            {
                doTheRestore = false;
                _logManager.WriteDebug("IsRemoteDesktopServicesRoleInstalled == true, done");
            }

            if (_settingsManager.DisableSplash_DontHandleDelayedDesktopSwitchTimeout || _prouNetClientService.IsUserSameAsService())
            {
                doTheRestore = false;
                _logManager.WriteDebug("DisableSplash_DontHandleDelayedDesktopSwitchTimeout == true, done");
            }

            if (doTheRestore)
            {
                _delayedDesktopSwitchTimeout.Restore();
            }
        }

        #endregion Methods
    }
}
