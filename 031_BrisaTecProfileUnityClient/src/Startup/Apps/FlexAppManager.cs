/*
 * Deploys and removes a packaged component and its Windows service on top of the shared service
 * deployment base class, supplying the component's names and overriding its hooks. Deploy picks
 * the service executable by OS bitness. When the component is outdated and the container service
 * is present, Deploy may first reverse-deploy and restart the machine, and it then runs the base
 * deployment. The overrides lock down a data folder when it is created and create and mount a VHD
 * and install or start the container service after deployment. Before removal they unmount the VHD
 * and remove services and driver files, and during extraction two credential DLLs are allowed to
 * fail. _isDotNet452IsInstalled and _didPostDeployWork carry state between Deploy and
 * PostDeployWork.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Directory = System.IO.Directory;
using DirectoryInfo = System.IO.DirectoryInfo;
using File = System.IO.File;
using Path = System.IO.Path;
using ServiceBase = BrisaTec.ProfileUnity.Client.Startup.Base.ServiceDeploymentManager;
using ServiceController = System.ServiceProcess.ServiceController;
using ServiceControllerStatus = System.ServiceProcess.ServiceControllerStatus;
using ServiceStartMode = System.ServiceProcess.ServiceStartMode;

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    /// <summary>
    /// Paths are built by joining the relative constants below with the Windows directory, the base
    /// class's _destinationPath, or ConfigurationManager.DestinationPathCalculated.
    /// </summary>
    internal class FlexAppManager : ServiceBase, IFlexAppManager
    {
        // container service
        private const string ContainerServiceName = "BrisatecContainerService";

        // ========================================================================================================================================================
        // misc constants
        // ========================================================================================================================================================
        private const string Name = "FlexAppManager";
        /// <summary>
        /// Subfolder of DestinationPathCalculated that also identifies this component in the
        /// up-to-date check and in the base deploy and reverse-deploy calls.
        /// </summary>
        internal const string SubFolderName = "FlexApp";
        /// <summary>
        /// This folder sits under the deployment destination. ExtraDeployWork creates it with an
        /// ACL limited to two well-known principals.
        /// </summary>
        internal const string DataSubFolderName = @"policies\restriction";
        /// <summary>
        /// Archive name passed to the base Deploy; its contents are extracted through the
        /// DeployDecompressAllFiles override below.
        /// </summary>
        internal const string ZipFileName = "flexapp.zip";

        // ========================================================================================================================================================
        // service related constants
        // ========================================================================================================================================================
        internal const string ServiceName = "lwluserapp";
        internal const string ServiceDisplayName = "Renvetor Labs UIA Service";
        internal const string ServiceDescription = "Manages FlexApp UIA, Application Restrictions, Triggers based on app open / close and real-time elevation requests.";
        /// <summary>
        /// Deploy and ReverseDeploy choose between these two names by Is64BitOperatingSystem in the
        /// same way, so removal targets the executable that deployment installed.
        /// </summary>
        internal const string ServiceExeFileName64 = "brisatec_userapp_service64.exe";
        internal const string ServiceExeFileName32 = "brisatec_userapp_service.exe";
        /// <summary>
        /// No service XML name is supplied here, unlike ProfileManager, which passes one that its
        /// UpdateServiceXml override rewrites.
        /// </summary>
        internal const string ServiceXmlFileName = null;
        /// <summary>
        /// Relative log folder handed to the base Deploy; ProfileManager uses the same value.
        /// </summary>
        internal const string ServiceLogSubFolder = @"Temp\ProfileUnity";

        // ========================================================================================================================================================
        // vhd related constants
        // ========================================================================================================================================================
        internal const string VhdFileNamdAndSubFolder = @"Temp\VHD-SCSI.vhd";
        /// <summary>
        /// Both VHD constants are relative to ComputerInfo.EnvironmentWinDir. With C:\Windows they
        /// give the file C:\Windows\Temp\VHD-SCSI.vhd, mounted on the folder
        /// C:\Windows\Temp\VHD-SCSI.
        /// </summary>
        internal const string VhdMountPath = @"Temp\VHD-SCSI";
        /// <summary>
        /// Runs external programs: the restart command, the sc call for the proc_info service and
        /// the container service installer.
        /// </summary>
        private readonly ICommandLineManager _commandLineManager;

        private readonly ITriggerExeCommand _triggerExeCommand;
        /// <summary>
        /// Creates, mounts and unmounts the VHD for the VHD methods below.
        /// </summary>
        private readonly IVhdExeCommand _vhdExeCommand;
        /// <summary>
        /// Set only at the end of PostDeployWork and never cleared in this class. Deploy therefore
        /// calls PostDeployWork itself only if no earlier call on this instance ran to completion.
        /// </summary>
        private bool _didPostDeployWork;
        /// <summary>
        /// Copied from Deploy's argument before the base deployment runs; PostDeployWork reads it
        /// to decide whether the container service is handled at all.
        /// </summary>
        private bool _isDotNet452IsInstalled;

        public FlexAppManager(IComputerInfo computerInfo, IFileManager fileManager, IWin32FileManager win32FileManager, 
            IDirectoryManager directoryManager, IConfigurationManager configurationManager, ILogManager logManager, IServiceManager serviceManager, 
            ICompressionManager compressionManager, ICommandLineManager commandLineManager, IVhdExeCommand vhdExeCommand, ITriggerExeCommand triggerExeCommand, IFileUnlocker fileUnlocker)
            : base(computerInfo, fileManager, win32FileManager, directoryManager, configurationManager, logManager, serviceManager, compressionManager, fileUnlocker)
        {
            _commandLineManager = commandLineManager;
            _vhdExeCommand = vhdExeCommand;
            _triggerExeCommand = triggerExeCommand;
        }

        /// <summary>
        /// Returns the base Deploy result; the reboot branch, PostDeployWork and the sc call do not
        /// change it.
        /// </summary>
        public bool Deploy(bool isDotNet452IsInstalled)
        {
            _isDotNet452IsInstalled = isDotNet452IsInstalled;

            var serviceExeFileName = ComputerInfo.Is64BitOperatingSystem
                ? ServiceExeFileName64
                : ServiceExeFileName32;

            // Evaluated left to right: the version check runs first, the service query runs only
            // when the component is outdated, and the configuration switch is checked last.
            // Example: outdated, container service installed and reboot allowed leads to reverse
            // deployment and restart; with reboot not allowed, deployment simply proceeds.
            if (!IsUpToDate(ConfigurationManager.FlexAppVersionFileName, SubFolderName) &&
                ServiceManager.IsInstalled(ContainerServiceName) &&
                ConfigurationManager.AllowRebootOnContainerServiceUpgrade)
            {
                LogManager.WriteDebug(
                    "flexapp is not up to date and container service is installed.  Uninstalling container service and rebooting machine...");
                {
                    LogManager.WriteDebug("uninstalling...");
                    // Removes this component in full, including the PreReverseDeployWork step that
                    // uninstalls the container service. The check that follows confirms the
                    // service is gone before any restart.
                    ReverseDeploy();

                    if (!ServiceManager.IsInstalled(ContainerServiceName))
                    {
                        // The restart is launched without waiting and given a one-second delay
                        // ('-r -t 1'), so this process can end itself first.
                        LogManager.WriteDebug("container service is no longer installed, shutting down computer...");

                        // restart the machine
                        _commandLineManager.RunAsync(@"shutdown.exe",
                            "-r -t 1");

                        LogManager.WriteDebug("killing current process...");

                        // Killing the current process ends Deploy on this path, so nothing after
                        // it in Deploy runs.
                        var processThatKillsItselfImmediately = Process.GetCurrentProcess();
                        processThatKillsItselfImmediately.Kill();
                        // wow this isnt even logged! gets killed instantly...
                        LogManager.WriteDebug("current process has been killed hahaha...");
                    }
                    else
                    {
                        // With the service still present, no restart happens and deployment
                        // continues over the existing installation.
                        LogManager.WriteWarning("container service is still installed!!! will not attempt reboot");
                    }
                }
            }

            LogManager.WriteDebug("flexappmanager is deploying...");

            // The service is registered as AutoStart, and InstallFlexAppService is passed as this
            // component's install level.
            var returnValue = Deploy(Name, ConfigurationManager.FlexAppVersion, ConfigurationManager.FlexAppVersionFileName, SubFolderName, ZipFileName,
                ServiceBootFlag.AutoStart, ServiceName, ServiceDisplayName, ServiceDescription, serviceExeFileName, ServiceXmlFileName, ServiceLogSubFolder, ConfigurationManager.InstallFlexAppService);

            if (!_didPostDeployWork)
            {
                // Runs here only when no earlier PostDeployWork call on this instance, such as one
                // made during the base deployment, finished.
                PostDeployWork();
            }

            // The sc syntax needs the space after 'start='. The command runs asynchronously
            // through cmd.exe, and nothing waits for or checks its result.
            if (ServiceManager.IsInstalled("brisatec_proc_info"))
            {
                LogManager.WriteDebug("making sure that brisatec_proc_info's startup mode is system");
                _commandLineManager.RunAsync("cmd.exe", $"/C sc config brisatec_proc_info start= system");
            }
            else
            {
                LogManager.WriteDebug("brisatec_proc_info is ?not? installed");
            }

            return returnValue;
        }

        public void ReverseDeploy()
        {
            // Uses the same bitness choice as Deploy, so the base removal targets the executable
            // that was installed.
            var serviceExeFileName = ComputerInfo.Is64BitOperatingSystem
                ? ServiceExeFileName64
                : ServiceExeFileName32;

            ReverseDeploy(Name, SubFolderName, ServiceName, serviceExeFileName);
        }

        [Log(EntryOnly = true)]
        protected override void ExtraDeployWork()
        {
            // ========================================================================================================================================================
            // make sure that the destination subfolder exists ----------------------------------------------------------------------------------------------------------
            // ========================================================================================================================================================
            var restrictionPath = Path.Combine(_destinationPath, DataSubFolderName);
            // The ACL is set only when the folder is created; an existing folder keeps the
            // permissions it already has.
            if (!Directory.Exists(restrictionPath))
            {
                Directory.CreateDirectory(restrictionPath);

                var dInfo = new DirectoryInfo(restrictionPath);
                var dSecurity = dInfo.GetAccessControl();
                // Turns on protection from inheritance and drops inherited entries (second
                // argument false) before the explicit rules are cleared below.
                dSecurity.SetAccessRuleProtection(true, false);

                // Rules reported for the folder are removed, so that the two rules added below
                // define access.
                foreach (
                    var rule in dSecurity.GetAccessRules(true, true, typeof (NTAccount)))
                {
                    if (rule is FileSystemAccessRule)
                    {
                        dSecurity.RemoveAccessRule((FileSystemAccessRule) rule);
                    }
                }

                var mySid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                dSecurity.AddAccessRule(new FileSystemAccessRule(mySid, FileSystemRights.FullControl,
                    AccessControlType.Allow));

                var myAdminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                dSecurity.AddAccessRule(new FileSystemAccessRule(myAdminSid, FileSystemRights.FullControl,
                    AccessControlType.Allow));

                // Nothing changes on disk until the modified security object is written back here.
                dInfo.SetAccessControl(dSecurity);
            }
        }

        [Log(EntryOnly = true)]
        protected override void PostDeployWork()
        {
            var osVerison = ComputerInfo.OsVersion;

            // The VHD is skipped only when the Remote Desktop Services role is installed and
            // OsVersion is Win2008R2, Win2012, Win2012R2 or Win2016. Example: the role on Win2016
            // skips it, while the same role on another version, or no role at all, creates it.
            if (!(ComputerInfo.IsRemoteDesktopServicesRoleInstalled
                && (osVerison == OsVersion.Win2008R2 || osVerison == OsVersion.Win2012 || osVerison == OsVersion.Win2012R2 || osVerison == OsVersion.Win2016)))
            {
                // ========================================================================================================================================================
                // VHD message --------------------------------------------------------------------------------------------------------------------------------------
                // ========================================================================================================================================================
                var vhdFileNameAndPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdFileNamdAndSubFolder);
                var vhdMountPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdMountPath);

                // CreateAndMountVhd returns early when PreInstallVhdDriver is off, so this call
                // can do nothing.
                CreateAndMountVhd(vhdFileNameAndPath, vhdMountPath);
            }

            // ========================================================================================================================================================
            // container service stuff --------------------------------------------------------------------------------------------------------------------------------
            // ========================================================================================================================================================
            if (_isDotNet452IsInstalled)
            {
                // The container service is handled only when Deploy's isDotNet452IsInstalled
                // argument was true; otherwise only a log line is written.
                if (!ServiceManager.IsInstalled(ContainerServiceName))
                {
                    LogManager.WriteDebug("installing container service");

                    // The installer path under the deployment destination follows OS bitness, for
                    // example ContainerService\x64\VirtFsService.exe on a 64-bit system.
                    var containerServiceExePath = ComputerInfo.Is64BitOperatingSystem
                        ? Path.Combine(_destinationPath, "ContainerService\\x64\\VirtFsService.exe")
                        : Path.Combine(_destinationPath, "ContainerService\\x86\\VirtFsService.exe");

                    if (File.Exists(containerServiceExePath))
                    {
                        // Two nested checks use the same setting: this one gates running the
                        // installer, and the inner one chooses between starting the service and
                        // setting it to Manual.
                        if (ConfigurationManager.InstallContainerService.AtLeast(InstallFlag.Install))
                        {
                            LogManager.WriteDebug($"fileName       : {containerServiceExePath}");
                            LogManager.WriteDebug($"arguments      : /install");
                            var standardOutput = string.Empty;
                            var standardError = string.Empty;
                            // The exit code and output are only logged; the start or Manual step
                            // below follows whatever the installer returned.
                            var exitCode = _commandLineManager.Run(containerServiceExePath, "/install", out standardOutput, out standardError);
                            LogManager.WriteDebug($"exitCode       : {exitCode}");
                            LogManager.WriteDebug($"standardOutput : {standardOutput}");
                            LogManager.WriteDebug($"standardError  : {standardError}");

                            if (ConfigurationManager.InstallContainerService.AtLeast(InstallFlag.Start))
                            {
                                LogManager.WriteDebug("starting container service");
                                ServiceManager.Start(ContainerServiceName, ConfigurationManager.ServiceTimeoutInMs);
                            }
                            else
                            {
                                LogManager.WriteDebug("will not start container service, StartContainerService == false, setting startup type to manual");
                                // Manual startup keeps an installed but unstarted service from
                                // starting by itself at boot.
                                ServiceManager.SetStartupType(ContainerServiceName, ServiceStartMode.Manual);
                            }
                        }
                        else
                        {
                            LogManager.WriteDebug("will not install and start container service, InstallContainerService == false");
                        }
                    }
                    else
                    {
                        LogManager.WriteDebug("will not install and start container service, file does not exist: " + containerServiceExePath);
                    }
                }
                else
                {
                    // When the service is already installed, its startup type is set again on
                    // every run, so a change to InstallContainerService takes effect without
                    // reinstalling.
                    LogManager.WriteDebug("container service is already installed");

                    if (ConfigurationManager.InstallContainerService.AtLeast(InstallFlag.Start))
                    {
                        LogManager.WriteDebug("setting container service to automatic");
                        ServiceManager.SetStartupType(ContainerServiceName, ServiceStartMode.Automatic);

                        LogManager.WriteDebug("starting container service");
                        ServiceManager.Start(ContainerServiceName, ConfigurationManager.ServiceTimeoutInMs);
                    }
                    else
                    {
                        LogManager.WriteDebug("will not start container service, StartContainerService == false, setting startup type to manual");
                        ServiceManager.SetStartupType(ContainerServiceName, ServiceStartMode.Manual);
                    }
                }
            }
            else
            {
                LogManager.WriteDebug("will not install container service, _isDotNet452IsInstalled = false");
            }

            // Set last, so an exception in any step above leaves the flag false.
            _didPostDeployWork = true;
        }

        [Log(EntryOnly = true)]
        protected override void PreReverseDeployWork()
        {
            // VHD cleanup is tied to the same PreInstallVhdDriver switch that controls VHD
            // creation.
            if (ConfigurationManager.PreInstallVhdDriver)
            {
                // ========================================================================================================================================================
                // remove Profileunity VHD mount and worry about the 'You must format this disk' message ------------------------------------------------------------
                // ========================================================================================================================================================
                var vhdFileNameAndPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdFileNamdAndSubFolder);
                var vhdMountPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdMountPath);

                var pathToExe = Path.Combine(ConfigurationManager.DestinationPathCalculated, SubFolderName);

                // UnmountVhd logs its failures instead of throwing them and may delete the file
                // itself, so the delete here still runs afterwards.
                if (File.Exists(vhdFileNameAndPath))
                {
                    UnmountVhd(pathToExe, vhdFileNameAndPath);
                    FileManager.Delete(vhdFileNameAndPath);
                }

                if (DirectoryManager.Exists(vhdMountPath))
                {
                    DirectoryManager.Delete(vhdMountPath, true);
                }
            }
            else
            {
                LogManager.WriteDebug("skipping remove vhd mount PreInstallVhdDriver == false");
            }

            // The defaults stop the container service first and pass throwError true to
            // Retry.Action; the two driver services below use other settings.
            TryUninstalService(ContainerServiceName);

            // remove obsolete drivers from ProfileUnity 6.1
            TryUninstalService("cbfltfs4", false, false);
            // ProfileUnity 6.1 File System Minifilter Driver

            TryUninstalService("cbreg", true, true);

            // ProfileUnity 6.1 Registry Minifilter Driver


            // remove already stopped drivers
            var driversDirectory = Path.Combine(Environment.SystemDirectory, "drivers");

            // Driver files are removed only after their services are uninstalled. TryDeleteFile
            // logs failures, so a locked file does not stop reverse deployment.
            TryDeleteFile(Path.Combine(driversDirectory, "cbfltfs4.sys"));

            TryDeleteFile(Path.Combine(driversDirectory, "cbreg.sys"));
        }

        /// <summary>
        /// stopFirst decides whether Stop runs and is also passed on to Uninstall. throwError is
        /// given to Retry.Action for both steps, each wrapped with the arguments 10 and 1000; a
        /// service that is not installed is only logged.
        /// </summary>
        private void TryUninstalService(string serviceName, bool stopFirst = true, bool throwError = true)
        {
            if (ServiceManager.IsInstalled(serviceName))
            {
                if (stopFirst)
                {
                    LogManager.WriteDebug("stopping service " + serviceName);

                    Retry.Action(LogManager, 10, 1000, throwError,
                        () => { ServiceManager.Stop(serviceName, ConfigurationManager.ServiceTimeoutInMs); });
                }

                LogManager.WriteDebug("uninstalling service " + serviceName);

                Retry.Action(LogManager, 10, 1000, throwError,
                    () => { ServiceManager.Uninstall(serviceName, ConfigurationManager.ServiceTimeoutInMs, stopFirst); });
            }
            else
            {
                LogManager.WriteDebug("will not uninstall service, does not exist: " + serviceName);
            }
        }

        private void TryDeleteFile(string fileNameAndPath)
        {
            // Any exception from the existence check or the delete is caught and logged at debug
            // level, so callers continue regardless.
            try
            {
                if (File.Exists(fileNameAndPath))
                {
                    LogManager.WriteDebug($"deleting file {fileNameAndPath}");
                    File.Delete(fileNameAndPath);
                }
                else
                {
                    LogManager.WriteDebug($"will not delete file {fileNameAndPath}, does not exit");
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteDebug($"error attempting to delete file {fileNameAndPath}, error was {ex.Message}");
            }
        }

        [Log]
        internal virtual void CreateAndMountVhd(string vhdFileNameAndPath, string vhdMountPath)
        {
            // With PreInstallVhdDriver false no VHD work happens, and an old VHD is not cleaned up
            // either.
            if (!ConfigurationManager.PreInstallVhdDriver)
            {
                LogManager.WriteDebug("skipping, PreInstallVhdDriver == false");
                return;
            }

            // The executable folder is DestinationPathCalculated joined with SubFolderName; it is
            // passed through to UnmountVhd and to the overload.
            var pathToExe = Path.Combine(ConfigurationManager.DestinationPathCalculated, SubFolderName);

            // Unmounting is attempted only when both the file and its mount folder exist. The file
            // and the folder (recursively) are then removed, and an empty mount folder is
            // recreated before the three-argument overload runs.
            if (FileManager.Exists(vhdFileNameAndPath) && DirectoryManager.Exists(vhdMountPath))
            {
                UnmountVhd(pathToExe, vhdFileNameAndPath);
            }

            if (FileManager.Exists(vhdFileNameAndPath))
            {
                FileManager.Delete(vhdFileNameAndPath);
            }

            if (DirectoryManager.Exists(vhdMountPath))
            {
                DirectoryManager.Delete(vhdMountPath, true);
            }

            if (!DirectoryManager.Exists(vhdMountPath))
            {
                DirectoryManager.CreateDirectory(vhdMountPath);
            }

            CreateAndMountVhd(pathToExe, vhdFileNameAndPath, vhdMountPath);
        }

        [Log]
        internal virtual void UnmountVhd(string pathToExe, string vhdFileNameAndPath)
        {
            try
            {
                // This fixed folder is logged and passed as the last two Unmount arguments, while
                // the create-and-mount overload passes a folder under %temp% to Create and Mount.
                var path = @"c:\windows\temp\ProfileUnity";
                LogManager.WriteDebug("path = " + path);
                LogManager.WriteDebug(Directory.Exists(path) ? "path exists" : "path doesnt exist");
                LogManager.WriteDebug("vhdFileNameAndPath = " + vhdFileNameAndPath);
                LogManager.WriteDebug(File.Exists(vhdFileNameAndPath) ? "vhdFileNameAndPath exists" : "vhdFileNameAndPath doesnt exist");

                // ---------------------------- try to unmount and then detach the vhd, but wait 500ms after it fail
                _vhdExeCommand.Unmount(vhdFileNameAndPath, true, path, path);

                // If the file survives the unmount, a 500 ms pause comes before a single delete
                // attempt, whose failure is only logged.
                if (File.Exists(vhdFileNameAndPath))
                {
                    // in the case that we couldnt delete it the first time, it's likely that the unmount experienced delayed-write failure
                    // experienced in virtual environments.
                    try
                    {
                        Thread.Sleep(500);
                        LogManager.WriteDebug("deleting vhdFileNameAndPath = " + vhdFileNameAndPath);
                        File.Delete(vhdFileNameAndPath);
                    }
                    catch
                    {
                        LogManager.WriteDebug("error deleting vhdFileNameAndPath = " + vhdFileNameAndPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // dont let an unmount failure error us out... it doesnt threaten to mess stuff up
                // if it doesnt stop, then it will unstop at reboot time
                LogManager.WriteWarning("there was a failure attempting to unmount the vhd: " + ex.Message);
            }
        }

        [Log]
        internal virtual void CreateAndMountVhd(string pathToExe, string vhdFileNameAndPath, string vhdMountPath)
        {
            // This overload repeats the unmount check, so it also handles a VHD that is still
            // mounted when called directly.
            if (File.Exists(vhdFileNameAndPath))
            {
                UnmountVhd(pathToExe, vhdFileNameAndPath);
            }

            // Directory.Delete without recursion fails on a non-empty folder; that failure is
            // logged and the existing folder is reused.
            if (Directory.Exists(vhdMountPath))
            {
                try
                {
                    LogManager.WriteDebug("deleting vhdMountPath = " + vhdMountPath);
                    Directory.Delete(vhdMountPath);
                    Thread.Sleep(500);
                }
                catch
                {
                    LogManager.WriteDebug("error deleting vhdMountPath = " + vhdMountPath);
                }
            }

            LogManager.WriteDebug("creating vhdMountPath = " + vhdMountPath);
            // This call sits outside the try, so a failure here reaches the caller; it does
            // nothing when the folder already exists.
            Directory.CreateDirectory(vhdMountPath);

            try
            {
                // If the temp variable is unset, Path.Combine with an empty first part gives a
                // relative subfolder of the current directory.
                var tempPath = Path.Combine((Environment.GetEnvironmentVariable("temp") ?? ""), "ProfileUnity");

                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                // Create runs before Mount, and a failure in either is logged as a warning rather
                // than thrown.
                _vhdExeCommand.Create(vhdFileNameAndPath, 1, true, false, null, tempPath, tempPath);
                _vhdExeCommand.Mount(vhdFileNameAndPath, vhdMountPath, tempPath, tempPath);
            }
            catch (Exception ex)
            {
                // dont let a create / mount failure error us out
                LogManager.WriteWarning("there was a failure attempting to create and mount the vhd: " + ex.Message);
            }
        }

        [Log(Args = true)]
        protected override void DeployDecompressAllFiles(string sourceZipFileNameAndPath, string destinationPath)
        {
            // In the file-by-file fallback, these two credential-manager DLLs are the only entries
            // whose failed extraction does not fail deployment.
            DeployDecompressAllFiles(sourceZipFileNameAndPath, destinationPath,
                new[] {"brisatec_cred_mgr64.dll", "brisatec_cred_mgr.dll"});
        }

        /// <summary>
        /// Falls back to extracting one file at a time after a bulk failure. Names match by
        /// case-insensitive suffix, e.g. "x64\BRISATEC_CRED_MGR64.DLL" matches
        /// "brisatec_cred_mgr64.dll".
        /// </summary>
        private void DeployDecompressAllFiles(string sourceZipFileNameAndPath, string destinationPath, string[] fileNamesItsOkNotToExtractSuccessfully)
        {
            try
            {
                // Bulk extraction comes first. Any exception switches to extracting every archive
                // entry one by one, including entries the bulk step may already have written.
                base.DeployDecompressAllFiles(sourceZipFileNameAndPath, destinationPath);
            }
            catch (Exception)
            {
                LogManager.WriteWarning("unable to extract all files, attempting file by file extraction");

                foreach (var file in CompressionManager.ArchiveFileNames(sourceZipFileNameAndPath))
                {
                        try
                        {
                            CompressionManager.DecompressFiles(sourceZipFileNameAndPath, destinationPath, new[] { file });
                        }
                        catch (Exception)
                        {
                            // FirstOrDefault yields the first listed name that the entry ends
                            // with, or null. Example: 'x86\brisatec_cred_mgr.dll' matches the
                            // second name, while 'x64\other.dll' matches none and is rethrown.
                            if (!string.IsNullOrEmpty(fileNamesItsOkNotToExtractSuccessfully.FirstOrDefault(x => file.ToLowerInvariant().EndsWith(x.ToLowerInvariant()))))
                            {
                                LogManager.WriteWarning("unable to extract file " + file + ", but extraction will continue");
                            }
                            else
                            {
                                LogManager.WriteError("unable to extract file " + file + ", will error out");
                                // Rethrowing leaves the loop, so later entries are not extracted
                                // and the original exception reaches the caller.
                                throw;
                            }
                        }
                }
            }
        }
    }
}
