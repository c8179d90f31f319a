/*
 * Removes a fixed profile-disk mount folder and has the app-directory manager clean up its old and
 * mount directories. This happens on uninstall, or on install when the app installer reports that
 * an install or update is needed. Install first checks a flag fixed at construction. It then asks
 * IAppInstaller for the status of the configured destination path and version file, and any other
 * status does nothing. Uninstall runs the same three steps without any checks.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Module;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class MiscFolderCleanup : IMiscFolderCleanup
    {
        private readonly IAppInstaller _appInstaller;
        private readonly string _destination;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly string _versionFileName;
        private readonly IFlexAppDirManager _flexAppDirManager; 

        public MiscFolderCleanup(
            IAppInstaller appInstaller,
            IConfigurationManager configurationManager,
            ILogManager logManager,
            IFlexAppDirManager flexAppDirManager)
        {
            _appInstaller = appInstaller;
            _logManager = logManager;
            _flexAppDirManager = flexAppDirManager;
            _versionFileName = configurationManager.ClientVersionFileName;
            // The flag is always Install, so the gate at the start of Install gives the same
            // answer on every call.
            _installFlag = InstallFlag.Install;
            _destination = configurationManager.DestinationPathCalculated;
        }

        private const string ProfileDiskMountsPath = @"c:\ProfileDiskMounts";

        [LogAttribute]
        public virtual void Install()
        {
            if (!_installFlag.AtLeast(InstallFlag.Deploy))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }

            var currentInstallStatus = _appInstaller.GetCurrentInstallStatus(_destination, _versionFileName);

            _logManager.WriteDebug($"currentInstallStatus : {currentInstallStatus}");

            // A fresh install and an update get identical cleanup. Any other status leaves the
            // folders alone.
            if (currentInstallStatus == CurrentInstallStatus.InstallNeeded)
            {
                // The folder is deleted before the app-directory cleanup calls. Because TryDelete
                // swallows its own errors, those calls still run if the delete fails.
                TryDelete(ProfileDiskMountsPath);
                _flexAppDirManager.CleanupOld();
                _flexAppDirManager.CleanupMount();
            }
            else if (currentInstallStatus == CurrentInstallStatus.UpdateNeeded)
            {
                TryDelete(ProfileDiskMountsPath);
                _flexAppDirManager.CleanupOld();
                _flexAppDirManager.CleanupMount();
            }
        }

        [LogAttribute]
        public virtual void Uninstall()
        {
            TryDelete(ProfileDiskMountsPath);
            _flexAppDirManager.CleanupOld();
            _flexAppDirManager.CleanupMount();
        }

        [LogAttribute]
        protected virtual void Cleanup()
        {
        }

        /// <summary>
        /// Deletes the directory tree recursively if it exists. A missing path is only logged, and
        /// any exception from the check or the delete becomes a warning instead of reaching the
        /// caller.
        /// </summary>
        [LogAttribute(Args = true)]
        protected virtual void TryDelete(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    _logManager.WriteDebug("path does not exist, done");
                    return;
                }

                Directory.Delete(path, recursive: true);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"unable to delete path '{path}', {ex.GetType().Name} {ex.Message}");
            }
        }
    }
}
