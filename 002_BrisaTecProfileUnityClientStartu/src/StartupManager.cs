/*
 * Installs the client on a machine and removes it again. Deploy first checks that the configured
 * source folder exists, then clears stale disk temp folders and reinstalls the launcher
 * executables when needed. It then wires up the chain loader, prepares a Temp folder with fixed
 * permissions and deploys each optional component whose configured flag allows it. It finishes
 * with the shared temp folder permissions, the installer registry settings, logoff scripting and
 * source cleanup. ReverseDeploy walks the same components back and ends by deleting the
 * destination folder and the product registry keys, with the add/remove programs manager last.
 * Paths and flags are reread from the configuration manager on each call.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Startup.Apps;
using BrisaTec.ProfileUnity.Client.Startup.Base;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;
using BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Startup
{
    /// <summary>
    /// Every field is readonly and every dependency is injected, so the class holds no mutable
    /// state and Deploy or ReverseDeploy can be called again with fresh configuration each time.
    /// </summary>
    internal class StartupManager : IStartupManager
    {
        /// <summary>
        /// These launcher executables are handled as one group in Deploy: their presence is
        /// checked, they are unlocked, and they are installed together. The constants below name
        /// the same files one by one.
        /// </summary>
        internal static readonly string[] ClientExeFileNames =
        {
            "client.exe",
            "rdpinit.exe",
            "userinit.exe",
            "ctxinit.exe"
        };

        /// <summary>
        /// These files are copied only in pure .NET mode, through the copy-if-old step; in hybrid
        /// mode the client .NET manager deploys instead and this list is not used.
        /// </summary>
        internal static readonly string[] ClientDotNetFileNames =
        {
            "Castle.Core.dll",
            "log4net.dll",
            "BrisaTec.ProfileUnity.Client.exe",
            "BrisaTec.ProfileUnity.Client.exe.config",
            "BrisaTec.ProfileUnity.Client.Framework.dll",
            "BrisaTec.ProfileUnity.Client.CmdService.exe",
            "BrisaTec.ProfileUnity.Client.CmdService.exe.config",
            "BrisaTec.ProfileUnity.Client.UserInit.exe",
            "BrisaTec.ProfileUnity.Client.UserInit.exe.config",
            "7z.dll",
            "7z64.dll",
            "7z.exe",
            "7z64.exe",
            "lzop.exe",
            "Ninject.dll",
            "Ninject.Extensions.Interception.dll",
            "Ninject.Extensions.Interception.DynamicProxy.dll",
            "SevenZipSharp.dll",
        };

        /// <summary>
        /// This is the subfolder of the destination that Deploy creates and sets permissions on,
        /// and that ReverseDeploy deletes recursively.
        /// </summary>
        internal const string TempSubFolder = "Temp";
        internal const string ClientExe = "client.exe";
        internal const string CtxInitExe = "ctxinit.exe";
        internal const string RdpInitExe = "rdpinit.exe";
        internal const string UserInitExe = "userinit.exe";
        private readonly IAddRemoveProgramsManager _addRemoveProgramsManager;
        private readonly IAppPaths _appPaths;
        private readonly IChainLoadManager _chainLoadManager;
        private readonly IClientDotNetManager _clientDotNetManager;
        private readonly IComputerOptimizer _computerOptimizer;
        private readonly IComputerInfo _computerInfo;
        private readonly IConfigurationManager _configurationManager;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IDirectoryManager _directoryManager;
        private readonly IDownloadDotNetManager _downloadDotNetManager;
        private readonly IDownloadManager _downloadManager;
        private readonly IElevationManager _elevationManager;
        private readonly IFileUnlocker _fileUnlocker;
        private readonly IFlexAppManager _flexAppManager;
        private readonly ILogManager _logManager;
        private readonly IPhotonAgentService _photonAgentService;
        private readonly IProfileDiskConfigManager _profileDiskConfigManager;
        private readonly IProfileManager _profileManager;
        private readonly IRegistryManager _registryManager;
        private readonly IServiceManager _serviceManager;
        private readonly IStartMenuManager _startMenuManager;
        private readonly IValidTargetsFileManager _validTargetsFileManager;
        private readonly IFileInstaller _fileInstaller;
        private readonly IStandAloneRegSettings _standAloneRegSettings;
        private readonly IStandAloneLogoffScripting _standAloneLogoffScripting;
        private readonly ISourceCleanup _sourceCleanup;

        /// <summary>
        /// The constructor only stores the injected collaborators, so no work happens until Deploy
        /// or ReverseDeploy is called.
        /// </summary>
        public StartupManager(
            IComputerOptimizer computerOptimizer,
            IComputerInfo computerInfo,
            IDirectoryManager directoryManager,
            IDownloadManager downloadManager,
            IDownloadDotNetManager downloadDotNetManager,
            IChainLoadManager chainLoadManager,
            IConfigurationManager configurationManager,
            ILogManager logManager,
            IElevationManager elevationManager,
            IFlexAppManager flexAppManager,
            IProfileManager profileManager,
            IClientDotNetManager clientDotNetManager,
            IStartMenuManager startMenuManager,
            IProfileDiskConfigManager profileDiskConfigManager,
            IAddRemoveProgramsManager addRemoveProgramsManager,
            IAppPaths appPaths,
            IServiceManager serviceManager,
            IFileUnlocker fileUnlocker,
            IRegistryManager registryManager,
            IValidTargetsFileManager validTargetsFileManager,
            IPhotonAgentService photonAgentService,
            ICommandLineManager commandLineManager,
            IFileInstaller fileInstaller,
            IStandAloneRegSettings standAloneRegSettings,
            IStandAloneLogoffScripting standAloneLogoffScripting,
            ISourceCleanup sourceCleanup
        )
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
            _addRemoveProgramsManager = addRemoveProgramsManager;
            _appPaths = appPaths;
            _serviceManager = serviceManager;
            _fileUnlocker = fileUnlocker;
            _registryManager = registryManager;
            _validTargetsFileManager = validTargetsFileManager;
            _photonAgentService = photonAgentService;
            _commandLineManager = commandLineManager;
            _fileInstaller = fileInstaller;
            _standAloneRegSettings = standAloneRegSettings;
            _standAloneLogoffScripting = standAloneLogoffScripting;
            _sourceCleanup = sourceCleanup;
        }

        [Log]
        public virtual void Deploy()
        {
            // These values are read once per call and used by every step below, so a configuration
            // change mid-deploy is not picked up.
            var clientVersion = _configurationManager.ClientVersion;
            var clientVersionFileName = _configurationManager.ClientVersionFileName;
            var sourcePath = _configurationManager.SourcePathCalculated;
            var destinationPath = _configurationManager.DestinationPathCalculated;
            // The Temp path is derived from the destination; for example, a destination of D gives
            // D\Temp.
            var destinationTempPath = Path.Combine(destinationPath, TempSubFolder);

            _logManager.WriteDebug("osVersion           : " + _computerInfo.OsVersion);
            _logManager.WriteDebug("clientVersion       : " + clientVersion);
            _logManager.WriteDebug("sourcePath          : " + sourcePath);
            _logManager.WriteDebug("destinationPath     : " + destinationPath);
            _logManager.WriteDebug("destinationTempPath : " + destinationTempPath);

            // A missing source aborts before anything on the machine is changed, so callers get a
            // DirectoryNotFoundException instead of a partial install.
            if (!_directoryManager.Exists(sourcePath))
            {
                _logManager.WriteDebug("Exiting, sourcePath does not exist.");
                throw new DirectoryNotFoundException("sourcePath missing");
            }

            // This runs before the launchers are replaced and catches its own failures, so it
            // never stops the deploy.
            CleanupFlexAppDiaFolder();
            _computerOptimizer.Deploy();
            // Unlocking, waiting and installing run only when the download manager does not report
            // the launchers as present at the destination for the given version file; otherwise
            // all three are skipped.
            if (!_downloadManager.Exists(destinationPath, clientVersionFileName, ClientExeFileNames))
            {
                try
                {
                    // This builds full paths such as destination\client.exe for each launcher
                    // name, so each file can be unlocked before it is overwritten.
                    var filePaths = ClientExeFileNames.ToList().Select(x => Path.Combine(destinationPath, x))
                        .ToList();
                    _fileUnlocker.UnlockFiles(filePaths, _logManager, true);
                }
                catch (Exception exception)
                {
                    // Unlock failures are only warnings, so the install still goes ahead; the
                    // client.exe wait below is the next guard.
                    _logManager.WriteWarning(exception);
                }

                // shutdown client.exe before installing
                if (_clientDotNetManager.WaitForClientExeToFinish())
                {
                    // agent is still running, so abandon our deployment
                    _logManager.WriteFatal(
                        "still detected client.exe running, abandoning attempt to install/update application");
                    // Returning here skips more than the file install: the chain loader, Temp
                    // folder, components and installer options are all skipped for this run.
                    return;
                }

                // InstallFlag.Install is passed explicitly, so the launchers are installed
                // whatever flags are configured.
                _fileInstaller.InstallFiles(sourcePath, destinationPath, clientVersion,
                    clientVersionFileName, ClientExeFileNames.ToList(), InstallFlag.Install);
            }

            // When the chain loader is disabled nothing is changed here, yet ReverseDeploy
            // unconfigures it without checking this setting.
            if (!_configurationManager.RunChainLoader)
            {
                _logManager.WriteDebug("RunChainLoader == false, will not run chainloader");
            }
            else
            {
                _chainLoadManager.Configure(
                    destinationPath,
                    _configurationManager.UserInitToReplaceFileNameAndPath
                );
            }

            if (!_directoryManager.Exists(destinationTempPath))
            {
                _logManager.WriteDebug("CreateDirectory Temp Running...");
                _directoryManager.CreateDirectory(destinationTempPath);
            }

            // Permissions are reapplied on every deploy, even when the Temp folder already
            // existed.
            _logManager.WriteDebug("SetDirectorySecurity Temp Running...");
            // Account names are resolved from well-known SIDs (Administrators, LocalSystem,
            // Authenticated Users) rather than hard-coded names, which differ on localized
            // Windows. Resolving the names and setting the ACL sit inside one retried action, so
            // both are attempted again together.
            Framework.Common.Retry.Action(_logManager, 10, 1000, true, () =>
            {
                var administratorsAccountName = _computerInfo.AccountName("S-1-5-32-544");
                var systemAccountName = _computerInfo.AccountName("S-1-5-18");
                var authenticatedUsersAccountName = _computerInfo.AccountName("S-1-5-11");

                string[] accountName =
                {
                    administratorsAccountName,
                    systemAccountName,
                    authenticatedUsersAccountName
                };

                // Each account gets full control, inherited by files and subfolders;
                // NoPropagateInherit stops the entries at the immediate children of Temp.
                _directoryManager.SetDirectorySecurity(destinationTempPath, FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.NoPropagateInherit, accountName);
            });

            _logManager.WriteDebug("Deleting valid dia targets files...");
            _validTargetsFileManager.DeleteAll();

            _logManager.WriteDebug("Starting install of components...");

            // The Tools folder is installed according to the InstallTools flag passed through, not
            // a fixed Install.
            DeployTools(sourcePath, destinationPath, clientVersionFileName, clientVersion, _configurationManager.InstallTools);

            // Each component below runs only when its configured flag is at least Deploy; a
            // skipped component only logs a debug line, and nothing already installed is removed.
            if (_configurationManager.InstallProfile.AtLeast(InstallFlag.Deploy))
            {
                _profileManager.Deploy();
            }
            else
            {
                _logManager.WriteDebug("InstallProfileCleanupService Skipped");
            }

            if (_configurationManager.InstallElevation.AtLeast(InstallFlag.Deploy))
            {
                _elevationManager.Deploy();
            }
            else
            {
                _logManager.WriteDebug("InstallElevationService Skipped");
            }

            // Pure .NET mode copies the listed client files directly and never consults the
            // InstallClientDotNet flag; hybrid mode relies on that flag and the client .NET
            // manager.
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

            if (!_configurationManager.InstallFlexApp.AtLeast(InstallFlag.Deploy))
            {
                _logManager.WriteDebug("InstallFlexAppService Skipped");
            }
            else
            {
                _flexAppManager.Deploy(true);
            }

            if (_configurationManager.InstallStartMenu.AtLeast(InstallFlag.Deploy))
            {
                _startMenuManager.Deploy();
            }
            else
            {
                _logManager.WriteDebug("InstallStartMenu Skipped");
            }

            // The profile disk configuration here is gated on the Install threshold rather than
            // Deploy.
            if (!_configurationManager.InstallFlexApp_ProfileDisk.AtLeast(InstallFlag.Install))
            {
                _logManager.WriteDebug("InstallProfileDiskConfig Skipped");
            }
            else
            {
                _profileDiskConfigManager.Deploy();
            }

            // The add/remove programs manager is called on every deploy, whatever the component
            // flags are.
            _addRemoveProgramsManager.Deploy();

            // Runs after every component has been deployed.
            RunIcaclsOptimization();

            // The installer options (registry settings, logoff script), then /CleanupSource.
            _standAloneRegSettings.Install();
            _standAloneLogoffScripting.Install();
            _sourceCleanup.Run();
        }

        /// <summary>
        /// Tears down in roughly the reverse order of Deploy. The installer options go first, then
        /// the client .NET services, then each flagged component, the Temp folder and the chain
        /// loader. Files, registry keys and the add/remove programs step come last. The client .NET
        /// manager is reversed twice: once early, and again after the chain loader is unconfigured.
        /// </summary>
        [Log]
        public virtual void ReverseDeploy()
        {
            var destinationPath = _configurationManager.DestinationPathCalculated;
            var destinationTempPath = Path.Combine(destinationPath, TempSubFolder);
            _logManager.WriteDebug("destinationPath: " + destinationPath);
            _logManager.WriteDebug("destinationTempPath: " + destinationTempPath);

            _standAloneLogoffScripting.Uninstall();
            _standAloneRegSettings.Uninstall();

            // Client Dot Net "Services" (tray application, agent service, and userinit service)
            _clientDotNetManager.ReverseDeploy();

            // Gating reads the current configuration, so a component is reversed only if its flag
            // is still at least Deploy at uninstall time.
            if (!_configurationManager.InstallFlexApp_ProfileDisk.AtLeast(InstallFlag.Deploy))
            {
                _logManager.WriteDebug("InstallProfileDiskConfig ReverseDeploy Skipped");
            }
            else
            {
                _profileDiskConfigManager.ReverseDeploy();
            }

            if (_configurationManager.InstallStartMenu.AtLeast(InstallFlag.Deploy))
            {
                _startMenuManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallStartMenu ReverseDeploy Skipped");
            }

            if (!_configurationManager.InstallFlexApp.AtLeast(InstallFlag.Deploy))
            {
                _logManager.WriteDebug("InstallFlexAppService ReverseDeploy Skipped");
            }
            else
            {
                _flexAppManager.ReverseDeploy();
            }

            if (_configurationManager.InstallElevation.AtLeast(InstallFlag.Deploy))
            {
                _elevationManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallElevationService ReverseDeploy Skipped");
            }

            // Settings Only
            if (_configurationManager.InstallProfile.AtLeast(InstallFlag.Deploy))
            {
                _profileManager.ReverseDeploy();
            }
            else
            {
                _logManager.WriteDebug("InstallProfileCleanupService ReverseDeploy Skipped");
            }

            // Temp
            if (_directoryManager.Exists(destinationTempPath))
            {
                _logManager.WriteDebug("DeleteDirectory Temp Running...");
                // The delete is recursive, so anything left inside Temp, including the permissions
                // set by Deploy, goes with it.
                _directoryManager.Delete(destinationTempPath, true);
            }

            // Chain Loader
            _chainLoadManager.Unconfigure(
                destinationPath,
                _configurationManager.UserInitToReplaceFileNameAndPath
            );

            // Final Cleanup
            _clientDotNetManager.ReverseDeploy();

            // Files are deleted through the helper first, so the recursive folder delete below has
            // less left to fail on.
            _directoryManager.TryDeleteFiles(destinationPath, 10, 10);
            // If Directory.Delete throws, for example on a file that is still locked, the error is
            // only logged as a warning; the optimizer, registry and add/remove programs cleanup
            // still run.
            try
            {
                // try first
                if (Directory.Exists(destinationPath))
                {
                    Directory.Delete(destinationPath, true);
                }
            }
            catch (Exception exception)
            {
                _logManager.WriteWarning(exception,
                    "An error occured trying to delete path = " + destinationPath + ", will cleanup via batch file");
            }
            // Cleanup Computer Optimizer
            _computerOptimizer.ReverseDeploy();

            ReverseDeployRegistrySettings();

            _addRemoveProgramsManager.ReverseDeploy();
        }

        /// <summary>
        /// Removes the product key from the local machine, the current user and every hive under
        /// HKEY_USERS, in both the native and WOW6432Node locations. Product keys are deleted
        /// outright. Their vendor parent key is deleted only when it has no subkeys and no values,
        /// so keys that other products keep under it survive. Children are removed first so that
        /// the parent check can find the parent empty.
        /// </summary>
        [Log]
        protected virtual void ReverseDeployRegistrySettings()
        {
            // Any registry error, such as a missing key, is swallowed, and a null subkey or value
            // array counts as empty.
            Action<string> removeKeyIfEmpty = key =>
            {
                try
                {
                    var subKeys = _registryManager.GetSubKeys(key, RegistryView.Default);
                    var valueNames = _registryManager.GetValueNames(key, RegistryView.Default);
                    if ((subKeys == null || subKeys.Length == 0) && (valueNames == null || valueNames.Length == 0))
                    {
                        _registryManager.DeleteSubKeyTree(key, RegistryView.Default);
                    }
                }
                catch
                {
                }
            };

            // This deletes the whole tree and swallows every error, including a missing key, so
            // one failure doesn't stop the remaining removals.
            Action<string> removeKeyForced = key =>
            {
                try
                {
                    _registryManager.DeleteSubKeyTree(key, RegistryView.Default);
                }
                catch
                {
                }
            };


            removeKeyForced(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity");
            removeKeyForced(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileUnity");
            removeKeyForced(@"HKEY_CURRENT_USER\SOFTWARE\Renvetor Labs\ProfileUnity");
            removeKeyForced(@"HKEY_CURRENT_USER\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileUnity");
            removeKeyIfEmpty(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs");
            removeKeyIfEmpty(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs");
            removeKeyIfEmpty(@"HKEY_CURRENT_USER\SOFTWARE\Renvetor Labs");
            removeKeyIfEmpty(@"HKEY_CURRENT_USER\SOFTWARE\WOW6432Node\Renvetor Labs");

            // Each subkey of HKEY_USERS is a loaded hive, for example a user SID, which gives
            // paths like HKEY_USERS\<sid>\SOFTWARE\...; hives without these keys fail silently
            // inside the lambdas. This GetSubKeys call is not wrapped, so an exception from it
            // leaves the method, and a null result skips the per-user pass.
            var subKeys = _registryManager.GetSubKeys(@"HKEY_USERS\", RegistryView.Default);
            if (subKeys == null) return;
            foreach (var subKey in subKeys)
            {
                removeKeyForced($@"HKEY_USERS\{subKey}\SOFTWARE\Renvetor Labs\ProfileUnity");
                removeKeyForced($@"HKEY_USERS\{subKey}\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileUnity");
                removeKeyIfEmpty($@"HKEY_USERS\{subKey}\SOFTWARE\Renvetor Labs");
                removeKeyIfEmpty($@"HKEY_USERS\{subKey}\SOFTWARE\WOW6432Node\Renvetor Labs");
            }
        }

        /// <summary>
        /// Deletes the old and current disk temp folders, but only when the client service is not
        /// installed or is stopped, so the folders are not removed while that service may be
        /// running. Every failure is logged as an error and swallowed, so Deploy continues.
        /// </summary>
        [Log]
        protected virtual void CleanupFlexAppDiaFolder()
        {
            // The path is read before the try so the outer catch can include it in its log line.
            var flexAppDiaTempPath = _appPaths.FlexAppDiaTemp;
            try
            {
                // Deletion happens only when the service is absent or reported Stopped; any other
                // status, such as Running or StopPending, leaves both folders in place.
                if (!_serviceManager.IsInstalled("ProuNetClientService") ||
                    _serviceManager.GetStatus("ProuNetClientService") == ServiceControllerStatus.Stopped)
                {
                    // remove old folders
                    try
                    {
                        // This try sits inside the outer one: a failure on an old path ends the
                        // loop and skips any remaining old paths, but the current temp folder
                        // below is still deleted.
                        foreach (var virtualDiskStorePath in _appPaths.FlexAppDiaTempOld)
                        {
                            if (_directoryManager.Exists(virtualDiskStorePath))
                            {
                                _logManager.WriteDebug("deleting FlexAppDiaTempOld path = " + virtualDiskStorePath);
                                _directoryManager.Delete(virtualDiskStorePath, true);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        _logManager.WriteDebug("unable to delete FlexAppDiaTempOld path");
                        _logManager.WriteError(exception);
                    }

                    if (_directoryManager.Exists(flexAppDiaTempPath))
                    {
                        _logManager.WriteDebug("deleting flexAppDiaTemp = " + flexAppDiaTempPath);
                        _directoryManager.Delete(flexAppDiaTempPath, true);
                    }
                }
            }
            catch (Exception exception)
            {
                _logManager.WriteDebug("unable to delete flexAppDiaTemp = " + flexAppDiaTempPath);
                _logManager.WriteError(exception);
            }
        }

        /// <summary>
        /// Installs the Tools subfolder, for example source\Tools into destination\Tools, and the
        /// given flag decides what the installer does with it.
        /// </summary>
        [Log]
        protected virtual void DeployTools(string sourcePath, string destinationPath, string clientVersionFileName, string clientVersion, InstallFlag installTools)
        {
            var toolsSource = Path.Combine(sourcePath, "Tools");
            var toolsDest = Path.Combine(destinationPath, "Tools");
            _fileInstaller.InstallFolder(toolsSource, toolsDest, clientVersion, clientVersionFileName, installTools);
        }

        /// <summary>
        /// Ensures the disk temp folder exists, then uses icacls to replace its explicit grants
        /// (/grant:r) with full control for Authenticated Users (*S-1-5-11), inherited by files
        /// (OI) and subfolders (CI). It removes inherited entries with /inheritance:r and finally
        /// marks the folder hidden. The ACL and hidden attribute are applied on every call, even
        /// when the folder already exists.
        /// </summary>
        [Log]
        protected virtual void RunIcaclsOptimization()
        {
            var flexAppDiaTempPath = _appPaths.FlexAppDiaTemp;
            _logManager.WriteDebug("path : " + flexAppDiaTempPath);

            if (_directoryManager.Exists(flexAppDiaTempPath))
            {
                _logManager.WriteDebug("path exists, skipping");
            }

            _logManager.WriteDebug("creating dir");
            _directoryManager.CreateDirectory(flexAppDiaTempPath);

            _logManager.WriteDebug("running icacls.exe");
            // Expanding %windir% means the system copy of icacls is run rather than whatever is
            // first on PATH.
            var icaclsPath = Environment.ExpandEnvironmentVariables(@"%windir%\system32\icacls.exe");
            _commandLineManager.RunAndLogOutput(icaclsPath,
                "\"" + flexAppDiaTempPath + "\" /grant:r *S-1-5-11:(OI)(CI)F /inheritance:r");

            _logManager.WriteDebug("hiding dir");
            var directoryInfo = new DirectoryInfo(flexAppDiaTempPath);
            // The |= keeps the folder's existing attributes and only adds Hidden.
            directoryInfo.Attributes |= FileAttributes.Hidden;
        }
    }
}
