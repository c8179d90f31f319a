/*
 * Decides whether and how to install the start menu. It returns early when the install flag is
 * below Deploy or the OS is not Windows 8, 8.1, Server 2012 or 2012 R2. Otherwise it asks the app
 * installer for the status of the version file in the destination. NothingToDo only reapplies the
 * configuration, while InstallNeeded and UpdateNeeded both run a full uninstall, unpack the files
 * again and reconfigure; any other status does nothing.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu {
    internal class StartMenuApp : IStartMenuApp {
        /// <summary>
        /// BrisatecStartMenuZip reads this constant too, so both classes resolve the same folder.
        /// </summary>
        public const string SubFolder = "Start Menu";
        private readonly IAppInstaller _appInstaller;
        private readonly IComputerInfo _computerInfo;
        private readonly string _destination;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly IBrisatecStartMenuZip _brisatecStartMenuZip;
        private readonly IStartMenuConfig _startMenuConfig;
        private readonly string _versionFileName;

        public StartMenuApp(IBrisatecStartMenuZip brisatecStartMenuZip, IStartMenuConfig startMenuConfig, IAppInstaller appInstaller, IConfigurationManager configurationManager,
                            ILogManager logManager, IComputerInfo computerInfo) {
            _brisatecStartMenuZip = brisatecStartMenuZip;
            _startMenuConfig = startMenuConfig;
            _appInstaller = appInstaller;
            _logManager = logManager;
            _computerInfo = computerInfo;

            _versionFileName = configurationManager.ClientDotNetVersionFileName;
            _installFlag = configurationManager.InstallStartMenu;
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, SubFolder);
        }

        [Log]
        public virtual void Install() {
            if (!_installFlag.AtLeast(InstallFlag.Deploy)) {
                _logManager.WriteDebug(string.Format("installFlag: '{0}', done", _installFlag));
                return;
            }

            if (!ValidOs()) {
                _logManager.WriteDebug("wrong os, done");
                return;
            }

            var currentInstallStatus = _appInstaller.GetCurrentInstallStatus(_destination, _versionFileName);
            _logManager.WriteDebug(string.Format("currentInstallStatus : {0}", currentInstallStatus));

            // Even when the files are current, the start menu configuration is applied again on
            // every install.
            if (currentInstallStatus == CurrentInstallStatus.NothingToDo) {
                InstallPrograms();
            }
            else if (currentInstallStatus == CurrentInstallStatus.InstallNeeded) {
                // Uninstalling first removes the old configuration and files before the zip is
                // unpacked again.
                Uninstall();
                InstallFiles();
                InstallPrograms();
            }
            else if (currentInstallStatus == CurrentInstallStatus.UpdateNeeded) {
                Uninstall();
                InstallFiles();
                InstallPrograms();
            }
        }

        [Log]
        public virtual void Uninstall() {
            // The configuration is removed before the files, so it never refers to a folder that
            // is already gone.
            UninstallPrograms();
            UninstallFiles();
        }

        [Log]
        protected virtual void InstallFiles() {
            _brisatecStartMenuZip.Install();
        }

        [Log]
        protected virtual void UninstallFiles() {
            _brisatecStartMenuZip.Uninstall();
        }

        [Log]
        protected virtual void InstallPrograms() {
            _startMenuConfig.Configure();
        }

        [Log]
        protected virtual void UninstallPrograms() {
            _startMenuConfig.Unconfigure();
        }

        [Log]
        protected virtual bool ValidOs() {
            var osVersion = _computerInfo.OsVersion;

            // This list is narrower than the one in ZipDeploymentManager; for example, Windows 10
            // and Server 2016 are rejected here.
            return osVersion == OsVersion.Win8 || osVersion == OsVersion.Win8p1 || osVersion == OsVersion.Win2012 || osVersion == OsVersion.Win2012R2;
        }
    }
}
