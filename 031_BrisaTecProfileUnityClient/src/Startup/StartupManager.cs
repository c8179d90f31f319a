/*
 * Installs and uninstalls the client on a machine by driving injected managers in a fixed order.
 * Deploy checks the source folder and clears cached FlexApp folders. It then deploys .NET and
 * optimizer settings, copies the executables when needed, and picks one chain-load route from the
 * server role and services. Next it secures a Temp folder and deploys each optional component
 * whose install flag allows it. ReverseDeploy undoes these steps in roughly reverse order and ends
 * by deleting the destination folder. No state is kept besides the injected managers and the
 * constants.
 */
namespace BrisaTec.ProfileUnity.Client.Startup
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using Framework.Common;
    using Framework.Logging;
    using Framework.Ms.Win32;
    using Framework.Sys.Info;
    using Framework.Sys.Io;
    using Framework.Sys.ServiceProcess;
    using Apps;
    using Base;
    using Framework.Object;
    using Framework.RetryRollback;
    using Properties;

    internal class StartupManager : IStartupManager
    {
        /// <summary>
        /// Subfolder under the destination path. Deploy creates it and grants it to administrators,
        /// local system and authenticated users; ReverseDeploy deletes it.
        /// </summary>
        internal const string TempSubFolder = "Temp";
        internal const string ClientExe = "client.exe";
        internal const string CtxInitExe = "ctxinit.exe";
        internal const string RdpInitExe = "rdpinit.exe";
        internal const string UserInitExe = "userinit.exe";
        /// <summary>
        /// Service names checked on the machine. IMAService and ServicesManager, together with the
        /// Remote Desktop Services role, choose the chain-load route; ProuNetClientService decides
        /// whether FlexApp cache folders may be deleted.
        /// </summary>
        internal const string ImaService = "IMAService";
        internal const string ServicesManager = "ServicesManager";
        internal const string ProuNetClientService = "ProuNetClientService";

        /// <summary>
        /// Executables passed to the download manager's existence check and copy in Deploy. The
        /// same names, joined to the destination path, are handed to the file unlocker before the
        /// copy.
        /// </summary>
        internal static readonly string[] ClientExeFileNames = { ClientExe, RdpInitExe, UserInitExe, CtxInitExe };

        /// <summary>
        /// File set passed to CopyIfOld, used only when PureDotNet is on.
        /// </summary>
        internal static readonly string[] ClientDotNetFileNames =
        {
            "Castle.Core.dll", "log4net.dll",
            "BrisaTec.ProfileUnity.Client.exe", "BrisaTec.ProfileUnity.Client.exe.config",
            "BrisaTec.ProfileUnity.Client.Framework.dll",
            "BrisaTec.ProfileUnity.Client.CmdService.exe", "BrisaTec.ProfileUnity.Client.CmdService.exe.config",
            "BrisaTec.ProfileUnity.Client.UserInit.exe", "BrisaTec.ProfileUnity.Client.UserInit.exe.config",
            "7z.dll", "7z64.dll", "7z.exe", "7za.exe",
            "lzop.exe",
            "Ninject.dll", "Ninject.Extensions.Interception.dll",
            "Ninject.Extensions.Interception.DynamicProxy.dll", "SevenZipSharp.dll"
        };

        private readonly IElevationManager _elevationManager;
        private readonly IClientDotNetManager _clientDotNetManager;
        private readonly IAppPaths _appPaths;
        private readonly IAddRemoveProgramsManager _addRemoveProgramsManager;
        private readonly IChainLoadManager _chainLoadManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IComputerOptimizer _computerOptimizer;
        private readonly IConfigurationManager _configurationManager;
        private readonly IDirectoryManager _directoryManager;
        private readonly IDotNetFrameworkManager _dotNetFrameworkManager;
        private readonly IDownloadDotNetManager _downloadDotNetManager;
        private readonly IDownloadManager _downloadManager;
        private readonly IFlexAppManager _flexAppManager;
        private readonly ILogManager _logManager;
        private readonly IProfileDiskConfigManager _profileDiskConfigManager;
        private readonly IProfileManager _profileManager;
        private readonly IServiceManager _serviceManager;
        private readonly IStartMenuManager _startMenuManager;
        private readonly IFileUnlocker _fileUnlocker;

        /// <summary>
        /// Stores each collaborator exactly as the container supplies it; nothing is called or
        /// null-checked here.
        /// </summary>
        public StartupManager(IComputerOptimizer computerOptimizer, IComputerInfo computerInfo,
            IDirectoryManager directoryManager, IDownloadManager downloadManager, IDownloadDotNetManager downloadDotNetManager, IChainLoadManager chainLoadManager, IConfigurationManager configurationManager, ILogManager logManager, IElevationManager elevationManager,
            IFlexAppManager flexAppManager, IProfileManager profileManager,
            IClientDotNetManager clientDotNetManager, IStartMenuManager startMenuManager,
            IProfileDiskConfigManager profileDiskConfigManager, IDotNetFrameworkManager dotNetFrameworkManager,
            IAddRemoveProgramsManager addRemoveProgramsManager, IAppPaths appPaths, IServiceManager serviceManager, IFileUnlocker fileUnlocker)
        {
            _computerOptimizer = computerOptimizer;
            _computerInfo = computerInfo;
            _directoryManager = directoryManager;
            _downloadManager = downloadManager;
            _downloadDotNetManager = downloadDotNetManager;
            _chainLoadManager = chainLoadManager;
            _configurationManager = configurationManager;
            _logManager = logManager;
            _elevationManager = elevationManager;
            _flexAppManager = flexAppManager;
            _profileManager = profileManager;
            _clientDotNetManager = clientDotNetManager;
            _startMenuManager = startMenuManager;
            _profileDiskConfigManager = profileDiskConfigManager;
            _dotNetFrameworkManager = dotNetFrameworkManager;
            _addRemoveProgramsManager = addRemoveProgramsManager;
            _appPaths = appPaths;
            _serviceManager = serviceManager;
            _fileUnlocker = fileUnlocker;
        }

        /// <summary>
        /// Runs the full install. It throws DirectoryNotFoundException when the source folder is
        /// missing, before any cleanup or deploy step has run. Later steps depend on earlier ones:
        /// the .NET framework deploy returns the flag the FlexApp deploy receives, and the Temp
        /// folder must exist before its permissions are set. Any exception that is not caught
        /// inside a step ends the run, and the Add/Remove Programs entry is then not written.
        /// </summary>
        [Log]
        public virtual void Deploy()
        {
            var clientVersion = _configurationManager.ClientVersion;
            var clientVersionFileName = _configurationManager.ClientVersionFileName;
            var sourcePath = _configurationManager.SourcePathCalculated;
            var destinationPath = _configurationManager.DestinationPathCalculated;
            var destinationCtxInitFileNameAndPath = Path.Combine(destinationPath, CtxInitExe);
            var destinationRdpInitFileNameAndPath = Path.Combine(destinationPath, RdpInitExe);
            var destinationUserInitFileNameAndPath = Path.Combine(destinationPath, UserInitExe);
            var destinationTempPath = Path.Combine(destinationPath, TempSubFolder);
            var systemRdpInitFileNameAndPath = Path.Combine(_computerInfo.EnvironmentSystemDirectory, RdpInitExe);
            var systemUserInitFileNameAndPath = Path.Combine(_computerInfo.EnvironmentSystemDirectory, UserInitExe);
            _logManager.WriteDebug("osVersion: " + _computerInfo.OsVersion);
            _logManager.WriteDebug("clientVersion: " + clientVersion);
            _logManager.WriteDebug("sourcePath: " + sourcePath);
            _logManager.WriteDebug("destinationPath: " + destinationPath);
            _logManager.WriteDebug("destinationCtxInitFileNameAndPath: " + destinationCtxInitFileNameAndPath);
            _logManager.WriteDebug("destinationRdpInitFileNameAndPath: " + destinationRdpInitFileNameAndPath);
            _logManager.WriteDebug("destinationUserInitFileNameAndPath: " + destinationUserInitFileNameAndPath);
            _logManager.WriteDebug("destinationTempPath: " + destinationTempPath);
            _logManager.WriteDebug("systemRdpInitFileNameAndPath: " + systemRdpInitFileNameAndPath);
            _logManager.WriteDebug("systemUserInitFileNameAndPath: " + systemUserInitFileNameAndPath);
            // Without a source folder nothing can be copied, so the method stops here.
            if (!_directoryManager.Exists(sourcePath))
            {
                _logManager.WriteDebug("Exiting, sourcePath does not exist.");
                throw new DirectoryNotFoundException("sourcePath missing");
            }

            // Runs before the copy so the cached FlexApp folders are gone ahead of the new files.
            // It logs and swallows its own errors, so it never stops Deploy.
            CleanupFlexAppDiaFolder();
            // The result is kept and passed to the FlexApp deploy further down.
            var pureDotNet = _dotNetFrameworkManager.Deploy();
            _computerOptimizer.Deploy();
            // Copying happens only when Exists returns false for the destination, version file
            // name and executable names.
            if (!_downloadManager.Exists(destinationPath, clientVersionFileName, ClientExeFileNames))
            {
                // An unlock failure is only logged as a warning, and the copy below is still
                // attempted.
                try
                {
                    // Check for locked file and try to unlock through best means possible
                    var filesToUnlock = ClientExeFileNames.ToList().Select(x => Path.Combine(destinationPath, x)).ToList();
                    // Each executable name is joined to the destination path, e.g. client.exe
                    // becomes destinationPath\client.exe.
                    _fileUnlocker.UnlockFiles(filesToUnlock, _logManager);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning(ex);
                }
                _downloadManager.Copy(sourcePath, destinationPath, clientVersionFileName, clientVersion,
                    ClientExeFileNames);
            }

            // On a Remote Desktop Services host where IMAService or ServicesManager exists,
            // ctxinit.exe is registered through AppSetup and the user-init replacement is removed.
            // Everywhere else user-init is set and the AppSetup entry is removed. This keeps only
            // one chain-load route in place.
            if (_computerInfo.IsRemoteDesktopServicesRoleInstalled &&
                ((_computerInfo.DoesServiceExist(ImaService)) || (_computerInfo.DoesServiceExist(ServicesManager))))
            {
                _chainLoadManager.AddToAppSetup(destinationCtxInitFileNameAndPath);
                _chainLoadManager.UnSetUserInit(destinationPath);
            }
            else
            {
                _chainLoadManager.SetUserInit(destinationPath, _configurationManager.UserInitToReplaceFileNameAndPath);
                _chainLoadManager.RemoveFromAppSetup(destinationCtxInitFileNameAndPath);
            }

            // Temp is created only when missing, but its permissions below are reapplied on every
            // run.
            if (!_directoryManager.Exists(destinationTempPath))
            {
                _logManager.WriteDebug("CreateDirectory Temp Running...");
                _directoryManager.CreateDirectory(destinationTempPath);
            }

            _logManager.WriteDebug("SetDirectorySecurity Temp Running...");
            // Setting the SetDirectorySecurity is erroring sometimes stating it cant find administrator, adding retry for specific exception
            Retry.Action(_logManager, maxRetries: 10, retryInterval: 1000, exceptions: true, action: () =>
            {
                // Account names come from well-known SIDs, so they match the names this system
                // uses for those groups.
                string[] directoryAccessUserGroups =
                {
                    _computerInfo.AccountName(Constants.BuiltinAdministratorsSID),
                    _computerInfo.AccountName(Constants.NtAuthorityLocalSystemSID),
                    _computerInfo.AccountName(Constants.NtAuthorityAuthenticatedUsersSID)
                };

                // Full control applies to files and subfolders inside Temp. NoPropagateInherit
                // limits the inherited entry to Temp's direct children.
                _directoryManager.SetDirectorySecurity(destinationTempPath, FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.NoPropagateInherit, directoryAccessUserGroups);
            });

            _logManager.WriteDebug("Starting install of components...");

            // Each optional component runs only when its flag is at least Deploy. A skipped
            // component is logged, so the debug log shows which ones were left out.
            if (_configurationManager.InstallProfileCleanupService.AtLeast(InstallFlag.Deploy))
            {
                _profileManager.Deploy();
            }
            else
            {
                _logManager.WriteDebug("InstallProfileCleanupService Skipped");
            }

            if (_configurationManager.InstallElevationService.AtLeast(InstallFlag.Deploy))
            {
                _elevationManager.Deploy();
            }
            else
            {
                _logManager.WriteDebug("InstallElevationService Skipped");
            }

            if (_configurationManager.InstallFlexAppService.AtLeast(InstallFlag.Deploy))
            {
                _flexAppManager.Deploy(pureDotNet);
            }
            else
            {
                _logManager.WriteDebug("InstallFlexAppService Skipped");
            }

            if (_configurationManager.InstallStartMenu.AtLeast(InstallFlag.Deploy))
            {
                _startMenuManager.Deploy();
            }
            else
            {
                _logManager.WriteDebug("InstallStartMenu Skipped");
            }

            // This component requires the Install level here, while ReverseDeploy checks it
            // against Deploy.
            if (_configurationManager.InstallProfileDiskConfig.AtLeast(InstallFlag.Install))
            {
                _profileDiskConfigManager.Deploy();
            }
            else
            {
                _logManager.WriteDebug("InstallProfileDiskConfig Skipped");
            }

            // PureDotNet chooses between copying the listed .NET files when older and the legacy
            // client .NET deploy; only one of the two runs.
            if (_configurationManager.PureDotNet)
            {
                _logManager.WriteDebug("Start running in pure .net net mode");
                _downloadDotNetManager.CopyIfOld(sourcePath, destinationPath, ClientDotNetFileNames);
            }
            else
            {
                _logManager.WriteDebug("Start running in hybrid .net / legacy mode");
                if (_configurationManager.InstallClientDotNet.AtLeast(InstallFlag.Deploy))
                {
                    _clientDotNetManager.Deploy();
                }
                else
                {
                    _logManager.WriteDebug("InstallClientDotNet Skipped");
                }
            }

            // Written last, so it is reached only when no earlier step has thrown.
            _addRemoveProgramsManager.Deploy();
        }

        /// <summary>
        /// Uninstalls components in roughly the reverse of Deploy's order, removes Temp and the
        /// chain-load entry, deletes the destination files and folder, and finally reverses the
        /// optimizer and Add/Remove Programs. It reads no source path. A failure to delete the
        /// folder does not stop the remaining steps.
        /// </summary>
        [Log]
        public virtual void ReverseDeploy()
        {
            var destinationPath = _configurationManager.DestinationPathCalculated;
            var destinationCtxInitFileNameAndPath = Path.Combine(destinationPath, CtxInitExe);
            var destinationRdpInitFileNameAndPath = Path.Combine(destinationPath, RdpInitExe);
            var destinationUserInitFileNameAndPath = Path.Combine(destinationPath, UserInitExe);
            var destinationTempPath = Path.Combine(destinationPath, TempSubFolder);
            var systemRdpInitFileNameAndPath = Path.Combine(_computerInfo.EnvironmentSystemDirectory, RdpInitExe);
            var systemUserInitFileNameAndPath = Path.Combine(_computerInfo.EnvironmentSystemDirectory, UserInitExe);
            _logManager.WriteDebug("destinationPath: " + destinationPath);
            _logManager.WriteDebug("destinationCtxInitFileNameAndPath: " + destinationCtxInitFileNameAndPath);
            _logManager.WriteDebug("destinationRdpInitFileNameAndPath: " + destinationRdpInitFileNameAndPath);
            _logManager.WriteDebug("destinationUserInitFileNameAndPath: " + destinationUserInitFileNameAndPath);
            _logManager.WriteDebug("destinationTempPath: " + destinationTempPath);
            _logManager.WriteDebug("systemRdpInitFileNameAndPath: " + systemRdpInitFileNameAndPath);
            _logManager.WriteDebug("systemUserInitFileNameAndPath: " + systemUserInitFileNameAndPath);

            // Runs without checking InstallClientDotNet or PureDotNet, before any component is
            // removed.
            _clientDotNetManager.ReverseDeploy();

            if (_configurationManager.InstallProfileDiskConfig.AtLeast(InstallFlag.Deploy))
            {
                _profileDiskConfigManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallProfileDiskConfig ReverseDeploy Skipped");
            }

            if (_configurationManager.InstallStartMenu.AtLeast(InstallFlag.Deploy))
            {
                _startMenuManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallStartMenu ReverseDeploy Skipped");
            }

            if (_configurationManager.InstallFlexAppService.AtLeast(InstallFlag.Deploy))
            {
                _flexAppManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallFlexAppService ReverseDeploy Skipped");
            }

            if (_configurationManager.InstallElevationService.AtLeast(InstallFlag.Deploy))
            {
                _elevationManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallElevationService ReverseDeploy Skipped");
            }

            if (_configurationManager.InstallProfileCleanupService.AtLeast(InstallFlag.Deploy))
            {
                _profileManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallProfileCleanupService ReverseDeploy Skipped");
            }

            // Temp is removed recursively before the rest of the destination is cleared.
            if (_directoryManager.Exists(destinationTempPath))
            {
                _logManager.WriteDebug("DeleteDirectory Temp Running...");
                _directoryManager.Delete(destinationTempPath, true);
            }

            // Uses the same role and service test as Deploy, so it removes the entry Deploy set as
            // long as the role and services have not changed since install.
            if (_computerInfo.IsRemoteDesktopServicesRoleInstalled &&
                ((_computerInfo.DoesServiceExist(ImaService)) || (_computerInfo.DoesServiceExist(ServicesManager))))
            {
                _chainLoadManager.RemoveFromAppSetup(destinationCtxInitFileNameAndPath);
            }
            else
            {
                _chainLoadManager.UnSetUserInit(destinationPath);
            }
            // Called a second time once the chain-load entry is gone, before any files are
            // deleted.
            _clientDotNetManager.ReverseDeploy();
            // Tries to delete the files in the destination, passing 10 and 10 to the directory
            // manager, before the folder itself is removed.
            _directoryManager.TryDeleteFiles(destinationPath, 10, 10);

            // A failure to delete the folder is logged as a warning only, and the optimizer and
            // Add/Remove Programs steps still run.
            try
            {
                if (Directory.Exists(destinationPath))
                {
                    Directory.Delete(destinationPath, true);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning(ex, "An error occured trying to delete path = " + destinationPath +
                                              ", will cleanup via batch file");
            }

            _computerOptimizer.ReverseDeploy();
            _addRemoveProgramsManager.ReverseDeploy();
        }

        /// <summary>
        /// Deletes the old FlexApp cache folders and then the current dia temp folder, but only
        /// when ProuNetClientService is not installed or is stopped. If that service is in any
        /// other state, nothing is deleted. Every error is logged and swallowed, so Deploy always
        /// continues.
        /// </summary>
        [Log]
        protected virtual void CleanupFlexAppDiaFolder()
        {
            var flexAppDiaTemp = _appPaths.FlexAppDiaTemp;

            try
            {
                if (!_serviceManager.IsInstalled(ProuNetClientService) ||
                    _serviceManager.GetStatus(ProuNetClientService) ==
                    System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    // This inner catch means a failure on one old path skips the rest of the old
                    // list, while the current folder is still tried below.
                    try
                    {
                        // Remove old FlexApp cache directories before copying ProUSelfHeal.dia folder.
                        foreach (var path in _appPaths.FlexAppDiaTempOld)
                        {
                            if (_directoryManager.Exists(path))
                            {
                                _logManager.WriteDebug("deleting FlexAppDiaTempOld path = " + path);
                                _directoryManager.Delete(path, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteDebug("unable to delete FlexAppDiaTempOld path");
                        _logManager.WriteError(ex);
                    }

                    // When new VMs are scanned out, the ProUSelfHeal's in the old FlexApp cached folder will have their Deploy flags set to false so that the new ProUSelfHeal 's will be implemented.
                    // Before we remove the existing ProUSelfHeal folders, check the ProuNetClientService service status.  If this service is running, that means the old ProUSelfHeal is still applying itself.
                    // This will throw off the check for the ProUSelfHeal being in the cached folder.  Only remove the ProUSelfHeal folder if the service does not exist, or the service is stopped.
                    if (_directoryManager.Exists(flexAppDiaTemp))
                    {
                        _logManager.WriteDebug("deleting flexAppDiaTemp = " + flexAppDiaTemp);
                        _directoryManager.Delete(flexAppDiaTemp, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Also reached when the service check itself throws; in that case nothing has been
                // deleted.
                _logManager.WriteDebug("unable to delete flexAppDiaTemp = " + flexAppDiaTemp);
                _logManager.WriteError(ex);
            }
        }
    }
}
