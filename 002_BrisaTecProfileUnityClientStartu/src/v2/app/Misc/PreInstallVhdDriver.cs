/*
 * Creates and mounts a small VHD under the Windows Temp folder on Windows 7 and Server 2008 R2
 * when configuration asks for it. Run checks the config flag, then the Remote Desktop Services
 * role, then the OS version. It clears any disk and mount folder left from an earlier run, then
 * creates and mounts a fresh disk through IVhdExeCommand. Exceptions inside are caught and logged
 * as a warning rather than passed to the caller.
 */
using System;
using System.IO;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    /// <summary>
    ///     Creates the VHD driver so PD will mount faster.  Windows 7 only
    /// </summary>
    internal class PreInstallVhdDriver : IPreInstallVhdDriver
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IConfigurationManager _configurationManager;
        private readonly ILogManager _logManager;
        private readonly IVhdExeCommand _vhdExeCommand;

        public PreInstallVhdDriver(IVhdExeCommand vhdExeCommand, IConfigurationManager configurationManager, IComputerInfo computerInfo, ILogManager logManager)
        {
            _vhdExeCommand = vhdExeCommand;
            _configurationManager = configurationManager;
            _computerInfo = computerInfo;
            _logManager = logManager;
        }

        [Log]
        public virtual void Run()
        {
            try
            {
                if (!_configurationManager.PreInstallVhdDriver)
                {
                    _logManager.WriteDebug("PreInstallVhdDriver == false, done");
                    return;
                }

                OsVersion osVersion = _computerInfo.OsVersion;
                if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
                {
                    _logManager.WriteDebug("rdsr is intalled, done");
                    return;
                }

                if ((osVersion != OsVersion.Win7) && (osVersion != OsVersion.Win2008R2))
                {
                    _logManager.WriteDebug("osVersion is not Win7 or Win2008R2, done");
                    return;
                }

                // With a Windows directory of C:\Windows, these resolve to
                // C:\Windows\Temp\VHD-SCSI.vhd, the mount folder C:\Windows\Temp\VHD-SCSI and the
                // working folder C:\Windows\Temp\ProfileUnity.
                string vhdPath = Path.Combine(_computerInfo.EnvironmentWinDir, @"Temp\VHD-SCSI.vhd");
                string vhdMountPath = Path.Combine(_computerInfo.EnvironmentWinDir, @"Temp\VHD-SCSI");
                string vhdWorkingDirPath = Path.Combine(_computerInfo.EnvironmentWinDir, @"Temp\ProfileUnity");

                if (!Directory.Exists(vhdWorkingDirPath))
                {
                    Directory.CreateDirectory(vhdWorkingDirPath);
                }

                // A leftover disk is unmounted only when both the file and its mount folder exist.
                // The half-second pause comes before the file and folder are deleted.
                if (File.Exists(vhdPath) && Directory.Exists(vhdMountPath))
                {
                    _vhdExeCommand.Unmount(vhdPath, true, vhdWorkingDirPath, null, false);
                    Thread.Sleep(500);
                }
                if (File.Exists(vhdPath))
                {
                    File.Delete(vhdPath);
                }
                if (Directory.Exists(vhdMountPath))
                {
                    Directory.Delete(vhdMountPath, true);
                }

                // The mount folder is recreated empty before Create and Mount, both of which use
                // the working folder created above.
                Directory.CreateDirectory(vhdMountPath);

                _vhdExeCommand.Create(vhdPath, 1, true, false, null, vhdWorkingDirPath);
                _vhdExeCommand.Mount(vhdPath, vhdMountPath, vhdWorkingDirPath, false);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. Anything already created stays in place
                // until a later run finds it and deletes it.
                _logManager.WriteWarning("there was a failure attempting to create and mount the vhd: " + ex.Message);
            }
        }
    }
}
