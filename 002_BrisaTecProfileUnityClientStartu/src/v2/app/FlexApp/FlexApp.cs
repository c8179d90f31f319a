using System.Diagnostics;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    /// <summary>
    /// Installs the application-layering component and its services, rebooting when an upgrade
    /// cannot finish in place.
    /// </summary>
    internal class FlexApp : IFlexApp  
    {
        public const string SubFolder = "FlexApp";

        private readonly IAppInstaller _appInstaller;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly string _destination;
        private readonly IFlexAppZip _flexAppZip;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IBrisatecProcInfoService _brisatecProcInfoService;
        private readonly IBrisatecUserAppService _brisatecUserAppService;
        private readonly ILwEnvironmentService _lwEnvironmentService;
        private readonly IProfileDiskConfig _profileDiskConfig;
        private readonly string _versionFileName;

        public FlexApp(IFlexAppZip flexAppZip, IBrisatecUserAppService brisatecUserAppService, IBrisatecContainerService brisatecContainerService,
            IBrisatecProcInfoService brisatecProcInfoService, ILwEnvironmentService lwEnvironmentService, IProfileDiskConfig profileDiskConfig,
            IAppInstaller appInstaller, IConfigurationManager configurationManager, ICommandLineManager commandLineManager, ILogManager logManager)
        {
            _flexAppZip = flexAppZip;
            _brisatecUserAppService = brisatecUserAppService;
            _brisatecContainerService = brisatecContainerService;
            _brisatecProcInfoService = brisatecProcInfoService;
            _lwEnvironmentService = lwEnvironmentService;
            _profileDiskConfig = profileDiskConfig;
            _appInstaller = appInstaller;
            _configurationManager = configurationManager;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
            _versionFileName = configurationManager.FlexAppVersionFileName;
            _installFlag = configurationManager.InstallFlexApp;
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, SubFolder);
        }

        #region IFlexApp members
        [Log]
        public virtual void Install(bool isClientServiceInstalled)
        {
            if (!_installFlag.AtLeast(InstallFlag.Deploy))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }

            var currentInstallStatus = _appInstaller.GetCurrentInstallStatus(_destination, _versionFileName);

            _logManager.WriteDebug($"currentInstallStatus : {currentInstallStatus}");

            //Non-existent
            if (currentInstallStatus == CurrentInstallStatus.None)
            {
                InstallPrograms();
            }
            else if (currentInstallStatus == CurrentInstallStatus.InstallNeeded)
            {
                InstallFiles();
                InstallPrograms();
            }
            else if (currentInstallStatus == CurrentInstallStatus.UpdateNeeded)
            {
                // Uninstall may reboot the machine and end this process, in which case the files
                // and programs are not reinstalled in this run.
                Uninstall(isClientServiceInstalled);
                InstallFiles();
                InstallPrograms();
            }
        }
        [Log]
        public virtual void Uninstall(bool isClientServiceInstalled)
        {     
            var currentInstallStatus = _appInstaller.GetCurrentInstallStatus(_destination, _versionFileName);
            // The state is captured before the uninstall, since the reboot decision needs what was
            // installed before removal.
            var containerServiceWasInstalled = _brisatecContainerService.IsInstalled();
            var profileDiskWasConfigured = _profileDiskConfig.IsConfigured();

            UninstallPrograms();
            // The reboot check sits between removing programs and removing files; a reboot ends
            // the process before the files are deleted.
            RebootIfNeeded(currentInstallStatus, containerServiceWasInstalled, profileDiskWasConfigured, isClientServiceInstalled);
            UninstallFiles();
        }
        #endregion
        
        #region protected methods
        [Log]
        protected virtual void InstallFiles()
        {
            _flexAppZip.Install();
        }
        [Log]
        protected virtual void UninstallFiles()
        {
            _flexAppZip.Uninstall();
        }
        [Log]
        protected virtual void InstallPrograms()
        {
            // Environment Variables must be configured first because Container Service
            // startup depends on %BrisaTecUserAppsData% and %BrisaTecShadowPath% being set.
            _lwEnvironmentService.Install();
            _brisatecUserAppService.Install();
            var containerServiceNeedsStart = _brisatecContainerService.Install();
            _brisatecProcInfoService.Configure();
            var profileDiskWasConfigured = _profileDiskConfig.Configure();

            // Start the Container Service only if it was just installed or re-registered,
            // or the profile disk was just configured.
            _brisatecContainerService.Start(containerServiceNeedsStart || profileDiskWasConfigured);
        }
        [Log]
        protected virtual void UninstallPrograms()
        {
            _lwEnvironmentService.Uninstall();
            _brisatecUserAppService.Uninstall();
            _brisatecContainerService.Uninstall();
            _brisatecProcInfoService.Unconfigure();
            _profileDiskConfig.Unconfigure();
        }
        [Log]
        protected virtual void RebootIfNeeded(CurrentInstallStatus currentInstallStatus, bool containerServiceWasInstalled, bool profileDiskWasConfigured, bool isClientServiceInstalled)
        {
            /* 
            During FlexApp Update

            One of these things is true:
                1. Container Service was upgraded 
                2. Credentials Manager lock

            Both occur during CPM upgrade but might also occur in some other customer situations.

            In 1st case, the setup program was able to completely remove the previous container and credmgr service before upgraded to 2.0.0.4
                and the reboot happens, the setup program will try to re-install the container and credmgr service.
            In 2nd case where CPM is not included, the BrisatecCreds.dll is normally locked by the Manager.exe(BrisaTec.ProfileUnity.Manager.exe)
                which shows up in TaskManager as Manager.exe having a child process :lwlcreds.dll. However when CPM is being upgraded,
                the Manager.exe is replaced by CPM.exe and the :lwlcreds.dll child process is nested under .NET Runtime Optimization Service. 
                CPM.exe will stop, and later uninstall this package from the computer, this package is trying to uninstall lwlcreds.dll, but cannot due
                to CPM.exe lock. Then later CPM.exe will fail to update lwlcreds.dll because this package is installing the new version of 
                lwlcreds.dll. In this situation, there is only one choice left - Reboot computer. 
             */

            _logManager.WriteDebug("FlexApp.RebootIfNeeded");
            _logManager.WriteDebug($"currentInstallStatus                 : {currentInstallStatus}");
            _logManager.WriteDebug($"containerServiceWasInstalled         : {containerServiceWasInstalled}");
            _logManager.WriteDebug($"profileDiskWasConfigured             : {profileDiskWasConfigured}");
            _logManager.WriteDebug($"isClientServiceInstalled             : {isClientServiceInstalled}");
            _logManager.WriteDebug($"AllowRebootOnContainerServiceUpgrade : {_configurationManager.AllowRebootOnContainerServiceUpgrade}");
            _logManager.WriteDebug($"AllowRebootWhenCredMgrIsLocked       : {_configurationManager.AllowRebootWhenCredMgrIsLocked}");

            _logManager.WriteDebug("FlexApp.RebootIfNeeded testing to see if we should for reboot because container service is installed or profile disk is configured");

            if (currentInstallStatus == CurrentInstallStatus.UpdateNeeded &&    
                (containerServiceWasInstalled || profileDiskWasConfigured) &&
                _configurationManager.AllowRebootOnContainerServiceUpgrade)
            {
                // A reboot is only useful once removal succeeded; if the service is still present,
                // rebooting would not help.
                if (_brisatecContainerService.IsInstalled())
                {
                    _logManager.WriteError("FlexApp.RebootIfNeeded container service is still installed!!! will not attempt reboot, giving up".ToUpper());
                    return;
                }

                if (_profileDiskConfig.IsConfigured())
                {
                    _logManager.WriteError("FlexApp.RebootIfNeeded profile disk is still configured!!! will not attempt reboot, giving up".ToUpper());
                    return;
                }

                _logManager.WriteDebug("FlexApp.RebootIfNeeded rebooting computer (container service upgrade)...");
                // With a one-second shutdown delay, the process is killed at once so no further
                // install steps run against a half-removed state.
                _commandLineManager.RunAsync("shutdown.exe", "-r -t 1");
                _logManager.WriteDebug("FlexApp.RebootIfNeeded killing current process...");
                Process.GetCurrentProcess().Kill();
                _logManager.WriteDebug("FlexApp.RebootIfNeeded current process has been killed hahaha...");
            }
            else
            {
                _logManager.WriteDebug("FlexApp.RebootIfNeeded reboot is not required because container service was uninstalled and/or profile disk was not configured");
            }

            _logManager.WriteDebug("FlexApp.RebootIfNeeded testing to see if we should for reboot because the client service was installed and profiledisk was configured which means credmgr.dll is locked");
            // This second check can also trigger after the first branch declined to reboot, or
            // when it logged and returned early.
            if (currentInstallStatus == CurrentInstallStatus.UpdateNeeded &&
                isClientServiceInstalled && profileDiskWasConfigured
                && _configurationManager.AllowRebootWhenCredMgrIsLocked)
            {
                _logManager.WriteDebug("FlexApp.RebootIfNeeded rebooting computer (credMgr lock)...");
                _commandLineManager.RunAsync("shutdown.exe", "-r -t 1");
                _logManager.WriteDebug("FlexApp.RebootIfNeeded killing current process...");
                Process.GetCurrentProcess().Kill();
                _logManager.WriteDebug("FlexApp.RebootIfNeeded current process has been killed hahaha...");
            }
            else
            {
                _logManager.WriteDebug("FlexApp.RebootIfNeeded reboot is not required bceause credmgr.dll was not locked");
            }
        }
        #endregion
    }
}
