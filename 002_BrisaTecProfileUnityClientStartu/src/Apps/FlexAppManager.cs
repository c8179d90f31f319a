/*
 * Installs and removes a per-machine service package by supplying the ServiceDeploymentManager
 * steps, and picks the 64-bit or 32-bit service executable from the OS bitness. Deploy may first
 * remove everything and restart the machine: this happens when the package is outdated, the
 * container service is present and configuration allows a reboot. Otherwise it runs the base
 * deployment, then PostDeployWork if that has not yet run, then adjusts an optional process-info
 * service. PostDeployWork reads a flag that Deploy stores first; it can rebuild a small VHD on
 * Win7 or Win2008R2 and install or configure the container service. Removal unmounts the VHD,
 * uninstalls the container service and two driver services, and deletes their driver files.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Startup.Base;
using BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc;

namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	/// <summary>
	/// Overrides hooks declared by ServiceDeploymentManager: extra and post deploy work,
	/// pre-removal work and archive extraction. The six services not passed to the base class are
	/// kept here for the VHD, registry, command-line and container-service steps.
	/// </summary>
	class FlexAppManager : ServiceDeploymentManager, IFlexAppManager
	{
		/// <summary>
		/// The container service that PostDeployWork installs and PreReverseDeployWork removes.
		/// Deploy also checks whether it is installed to decide on the uninstall-and-reboot path.
		/// </summary>
		const string ContainerServiceName = @"BrisatecContainerService";

		const string Name = @"FlexAppManager";
		internal const string SubFolderName = @"FlexApp";
		/// <summary>
		/// Relative to _destinationPath. ExtraDeployWork creates it with an ACL limited to SYSTEM
		/// and Administrators.
		/// </summary>
		internal const string DataSubFolderName = @"policies\restriction";
		internal const string ZipFileName = @"flexapp.zip";
		internal const string ServiceName = @"lwluserapp";
		internal const string ServiceDisplayName = @"Renvetor Labs UIA Service";
		internal const string ServiceDescription = @"Manages FlexApp UIA, Application Restrictions, Triggers based on app open / close and real-time elevation requests.";
		/// <summary>
		/// Deploy and ReverseDeploy both choose between these two names with the same
		/// Is64BitOperatingSystem test, so removal targets the executable that was deployed.
		/// </summary>
		internal const string ServiceExeFileName64 = @"brisatec_userapp_service64.exe";
		internal const string ServiceExeFileName32 = @"brisatec_userapp_service.exe";
		/// <summary>
		/// Passed as-is to the base Deploy, so no XML file name is supplied for this service.
		/// </summary>
		internal const string ServiceXmlFileName = null;
		internal const string ServiceLogSubFolder = @"Temp\ProfileUnity";
		/// <summary>
		/// Both VHD paths are joined to the Windows directory. With C:\Windows the file is
		/// C:\Windows\Temp\VHD-SCSI.vhd and the mount folder is C:\Windows\Temp\VHD-SCSI.
		/// </summary>
		internal const string VhdFileNamdAndSubFolder = @"Temp\VHD-SCSI.vhd";
		internal const string VhdMountPath = @"Temp\VHD-SCSI";

		readonly ICommandLineManager _commandLineManager;
		readonly IPhotonAgentService _photonAgentService;
		readonly IRegistryManager _registryManager;
		readonly IVhdExeCommand _vhdExeCommand;
		readonly IVirtFsServiceExeConfig _virtFsServiceExeConfig;
		readonly IUpdateAgentsJson _updateAgentsJson;

		/// <summary>
		/// Set only as the last step of PostDeployWork. If any step there throws, the flag stays
		/// false.
		/// </summary>
		bool _didPostDeployWork;
		/// <summary>
		/// PostDeployWork takes no arguments, so Deploy stores its parameter here. A false value
		/// skips every container-service step.
		/// </summary>
		bool _isDotNet452IsInstalled;

		/// <summary>
		/// The first nine dependencies go to the base class and the remaining six are stored for
		/// the steps specific to this manager.
		/// </summary>
		public FlexAppManager(IComputerInfo computerInfo, IFileManager fileManager, IWin32FileManager win32FileManager, IDirectoryManager directoryManager, IConfigurationManager configurationManager, ILogManager logManager, IServiceManager serviceManager, ICompressionManager compressionManager, ICommandLineManager commandLineManager, IVhdExeCommand vhdExeCommand, IFileUnlocker fileUnlocker, IPhotonAgentService photonAgentService, IVirtFsServiceExeConfig virtFsServiceExeConfig, IUpdateAgentsJson updateAgentsJson, IRegistryManager registryManager) : base(computerInfo, fileManager, win32FileManager, directoryManager, configurationManager, logManager, serviceManager, compressionManager,
			fileUnlocker)
		{
			_commandLineManager = commandLineManager;
			_vhdExeCommand = vhdExeCommand;
			_photonAgentService = photonAgentService;
			_virtFsServiceExeConfig = virtFsServiceExeConfig;
			_updateAgentsJson = updateAgentsJson;
			_registryManager = registryManager;
		}

		/// <summary>
		/// The bool returned is always the base Deploy result. The reboot branch, post-deploy work
		/// and process-info handling never change it.
		/// </summary>
		public bool Deploy(bool isDotNet452IsInstalled)
		{
			// Stored before any call that can reach PostDeployWork, which reads it.
			_isDotNet452IsInstalled = isDotNet452IsInstalled;

			string serviceExeFileName = ComputerInfo.Is64BitOperatingSystem ? ServiceExeFileName64 : ServiceExeFileName32;

			// All three must hold for the reboot path: the installed version is outdated according
			// to its version file, the container service exists, and reboot on upgrade is enabled.
			// Evaluation short-circuits left to right.
			if (!IsUpToDate(ConfigurationManager.FlexAppVersionFileName, SubFolderName) && ServiceManager.IsInstalled(ContainerServiceName) && ConfigurationManager.AllowRebootOnContainerServiceUpgrade == true)
			{
				LogManager.WriteDebug("flexapp is not up to date and container service is installed.  Uninstalling container service and rebooting machine...");
				LogManager.WriteDebug("uninstalling...");
				// Full removal runs first; the service state afterwards decides whether a restart
				// follows.
				ReverseDeploy();

				if (!ServiceManager.IsInstalled(ContainerServiceName)) // this is a sanity check, it should not return true since we just uninstalled the container service
				{
					LogManager.WriteDebug("container service is no longer installed, shutting down computer...");

					// Asks for a restart after one second. It runs asynchronously so this process
					// can end itself right away.
					_commandLineManager.RunAsync("shutdown.exe",
($"-r -t 1"));


					LogManager.WriteDebug("killing current process...");

					// Kill ends this process, so the deployment below is not reached on this path.
					System.Diagnostics.Process.GetCurrentProcess().Kill();
					LogManager.WriteDebug("current process has been killed hahaha...");
				}
				else
				{
					// With the service still present the method carries on into a normal
					// deployment without restarting.
					LogManager.WriteWarning("container service is still installed!!! will not attempt reboot");
				}
			}

			LogManager.WriteDebug("flexappmanager is deploying...");
			// AutoStart boot flag plus two install flags, one for the package and one for its
			// user-app service.
			var x = Deploy(Name, ConfigurationManager.FlexAppVersion, ConfigurationManager.FlexAppVersionFileName, SubFolderName, ZipFileName, ServiceBootFlag.AutoStart, ServiceName, ServiceDisplayName, ServiceDescription, serviceExeFileName, ServiceXmlFileName, ServiceLogSubFolder, ConfigurationManager.InstallFlexApp, ConfigurationManager.InstallFlexApp_BrisatecUserAppService);

			// PostDeployWork runs here only when it has not already completed during this
			// instance's life.
			if (!_didPostDeployWork)
			{
				PostDeployWork();
			}

			if (!ConfigurationManager.InstallFlexApp_BrisatecProcInfoService.AtLeast(InstallFlag.Install))
			{
				LogManager.WriteDebug(string.Format("InstallFlexApp_BrisatecProcInfoService: '{0}', done", ConfigurationManager.InstallFlexApp_BrisatecProcInfoService));
				return x;
			}

			// Sets the existing service's start type through sc config; the space after "start="
			// is required by sc syntax. RunAsync means Deploy does not wait for the result. When
			// the service is absent, nothing installs it here.
			if (ServiceManager.IsInstalled("brisatec_proc_info"))
			{
				LogManager.WriteDebug("making sure that brisatec_proc_info's startup mode is system");
				_commandLineManager.RunAsync("cmd.exe",
	$"/C sc config brisatec_proc_info start= system");
				return x;
			}

			LogManager.WriteDebug("brisatec_proc_info is ?not? installed");
			return x;
		}

		/// <summary>
		/// Uses the same bitness rule as Deploy to name the executable to remove.
		/// </summary>
		public void ReverseDeploy()
		{
			string serviceExeFileName = ComputerInfo.Is64BitOperatingSystem ? ServiceExeFileName64 : ServiceExeFileName32;
			ReverseDeploy(Name, SubFolderName, ServiceName, serviceExeFileName);
		}

		/// <summary>
		/// Creates the restriction policy folder with an ACL that allows only SYSTEM and
		/// Administrators.
		/// </summary>
		[Log(EntryOnly = true)]
		protected override void ExtraDeployWork()
		{
			string path = Path.Combine(_destinationPath, DataSubFolderName);

			// Runs only when the folder is missing, so an existing folder keeps whatever ACL it
			// already has.
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);

				var directoryInfo = new DirectoryInfo(path);
				DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
				// Blocks inheritance from the parent and discards inherited entries, so only the
				// rules added below remain.
				directorySecurity.SetAccessRuleProtection(true, false);

				// Also strips any explicit rules the folder got at creation, before granting
				// SYSTEM and Administrators.
				foreach (var rule in directorySecurity.GetAccessRules(true, true, typeof(NTAccount)))
				{
					if (rule is FileSystemAccessRule)
					{
						directorySecurity.RemoveAccessRule((FileSystemAccessRule)rule);
					}
				}

				// This constructor sets no inheritance flags, so each entry covers the folder
				// itself rather than being passed to items created inside it.
				var ssAdmin = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
				directorySecurity.AddAccessRule(new FileSystemAccessRule(ssAdmin, FileSystemRights.FullControl, AccessControlType.Allow));

				var saAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
				directorySecurity.AddAccessRule(new FileSystemAccessRule(saAdmin, FileSystemRights.FullControl, AccessControlType.Allow));

				// Nothing changes on disk until the edited security object is written back here.
				directoryInfo.SetAccessControl(directorySecurity);
			}
		}

		/// <summary>
		/// Two independent parts, the VHD step and then the container service step, followed by
		/// marking the work done. Example: on Win7, or on Win2008R2 without the Remote Desktop
		/// Services role, the VHD step proceeds if PreInstallVhdDriver is set. On Win2008R2 with
		/// that role it is skipped. On any other OS CreateAndMountVhd returns early by itself.
		/// </summary>
		[Log(EntryOnly = true)]
		protected override void PostDeployWork()
		{
			var osVersion = ComputerInfo.OsVersion;

			if (ComputerInfo.IsRemoteDesktopServicesRoleInstalled &&
			(osVersion == OsVersion.Win2008R2 || osVersion == OsVersion.Win2012 || osVersion == OsVersion.Win2012R2 || osVersion == OsVersion.Win2016 || osVersion == OsVersion.Win2019))
			{
			}
			else
			{
				// Same Windows-directory paths that PreReverseDeployWork later cleans up.
				string vhdFileNameAndPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdFileNamdAndSubFolder);
				string vhdMountPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdMountPath);
				CreateAndMountVhd(vhdFileNameAndPath, vhdMountPath);
			}

			if (_isDotNet452IsInstalled)
			{
				if (!ServiceManager.IsInstalled(ContainerServiceName))
				{
					LogManager.WriteDebug("installing container service");

					string virtFsServiceExeFile;
					if (ComputerInfo.Is64BitOperatingSystem)
					{
						// Bitness picks the x64 or x86 copy unpacked under the destination folder.
						virtFsServiceExeFile = Path.Combine(_destinationPath, @"ContainerService\x64\VirtFsService.exe");
					}
					else
					{
						virtFsServiceExeFile = Path.Combine(_destinationPath, @"ContainerService\x86\VirtFsService.exe");
					}

					if (File.Exists(virtFsServiceExeFile))
					{
						if (ConfigurationManager.InstallFlexApp_BrisatecContainerService.AtLeast(InstallFlag.Install))
						{
							string args = "/install";

							LogManager.WriteDebug($"fileName       : {virtFsServiceExeFile}");
							LogManager.WriteDebug($"arguments      : {args}");

							string standardOutput, standardError;
							// Runs synchronously. The exit code and output are only logged, and
							// the start or manual step below runs whatever they are.
							int exitCode = _commandLineManager.Run(virtFsServiceExeFile, args, out standardOutput, out standardError);

							LogManager.WriteDebug($"exitCode       : {exitCode}");
							LogManager.WriteDebug($"standardOutput : {standardOutput}");
							LogManager.WriteDebug($"standardError  : {standardError}");

							// A Start setting configures the service, makes it automatic and
							// starts it within ServiceTimeoutInMs; a lower setting leaves it
							// installed but manual. The already-installed branch below repeats
							// this logic, so keep the two in step.
							if (ConfigurationManager.InstallFlexApp_BrisatecContainerService.AtLeast(InstallFlag.Start))
							{
								ConfigureContainerServiceBasedOnPhotonAgentService();
								ServiceManager.SetStartupType(ContainerServiceName, ServiceStartMode.Automatic);
								ServiceManager.Start(ContainerServiceName, ConfigurationManager.ServiceTimeoutInMs);
							}
							else
							{
								LogManager.WriteDebug("will not start container service, StartContainerService == false, setting startup type to manual");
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
						LogManager.WriteDebug($"will not install and start container service, file does not exist: {virtFsServiceExeFile}");
					}
				}
				else
				{
					LogManager.WriteDebug("container service is already installed");

					// Same start-or-manual logic as after a fresh install, applied to the service
					// that already exists.
					if (ConfigurationManager.InstallFlexApp_BrisatecContainerService.AtLeast(InstallFlag.Start))
					{
						ConfigureContainerServiceBasedOnPhotonAgentService();
						ServiceManager.SetStartupType(ContainerServiceName, ServiceStartMode.Automatic);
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

			_didPostDeployWork = true;
		}

		/// <summary>
		/// Acts only when the agent service is installed. It sets a machine Explorer policy DWORD
		/// to 1, turns the service's appstream mode on, marks the container service for delayed
		/// start and runs the agents JSON install. Callers then set the startup type to automatic.
		/// </summary>
		[Log]
		protected virtual void ConfigureContainerServiceBasedOnPhotonAgentService()
		{
			if (_photonAgentService.IsInstalled())
			{
				LogManager.WriteDebug("PhotonAgent is installed, updating EnableShellShortcutIconRemotePath, updating AppstreamMode, setting delayed start");
				_registryManager.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\Explorer", "EnableShellShortcutIconRemotePath", 1, RegistryValueKind.DWord, RegistryView.Default);
				_virtFsServiceExeConfig.UpdateAppstreamMode(true);
				ServiceManager.SetDelayedStartup(ContainerServiceName, true);
				_updateAgentsJson.Install();
			}
			else
			{
				LogManager.WriteDebug("PhotonAgent is NOT installed, will not update AppstreamMode, will not set delayed start");
			}
		}

		/// <summary>
		/// VHD cleanup uses the same gates as CreateAndMountVhd, PreInstallVhdDriver plus Win7 or
		/// Win2008R2, so it mirrors creation. Service and driver-file removal then runs on every
		/// OS.
		/// </summary>
		[Log(EntryOnly = true)]
		protected override void PreReverseDeployWork()
		{
			if (!ConfigurationManager.PreInstallVhdDriver)
			{
				LogManager.WriteDebug("skipping remove vhd mount PreInstallVhdDriver == false");
			}
			else if (ComputerInfo.OsVersion != OsVersion.Win7 && ComputerInfo.OsVersion != OsVersion.Win2008R2)
			{
				LogManager.WriteDebug("skipping remove vhd mount, OsVersion is not Win7 or Win2008R2");
			}
			else
			{
				string vhdFileNameAndPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdFileNamdAndSubFolder);
				string vhdMountPath = Path.Combine(ComputerInfo.EnvironmentWinDir, VhdMountPath);

				// Passed to UnmountVhd as the tool location.
				string pathToExe = Path.Combine(ConfigurationManager.DestinationPathCalculated, SubFolderName);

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

			// The container service is stopped first and errors are rethrown through Retry.Action.
			// The filter-driver service is neither stopped nor allowed to throw.
			TryUninstalService(ContainerServiceName);
			TryUninstalService("cbfltfs4", false, false);
			TryUninstalService("cbreg");

			// Driver files live under System32\drivers. TryDeleteFile swallows failures, so a
			// locked file does not stop removal.
			TryDeleteFile(Path.Combine(Environment.SystemDirectory, "drivers", "cbfltfs4.sys"));
			TryDeleteFile(Path.Combine(Environment.SystemDirectory, "drivers", "cbreg.sys"));
		}

		/// <summary>
		/// stopFirst controls both the separate Stop call and the flag passed to Uninstall.
		/// throwError is handed to Retry.Action for both calls. A missing service is only logged.
		/// </summary>
		private void TryUninstalService(string serviceName, bool stopFirst = true, bool throwError = true)
		{
			if (ServiceManager.IsInstalled(serviceName))
			{
				if (stopFirst)
				{
					LogManager.WriteDebug($"stopping service {serviceName}");
					Retry.Action(LogManager, 10, 1000, throwError, () => ServiceManager.Stop(serviceName, ConfigurationManager.ServiceTimeoutInMs));
				}

				LogManager.WriteDebug($"uninstalling service {serviceName}");
				Retry.Action(LogManager, 10, 1000, throwError, () => ServiceManager.Uninstall(serviceName, ConfigurationManager.ServiceTimeoutInMs, stopFirst));
			}
			else
			{
				LogManager.WriteDebug($"will not uninstall service, does not exist: {serviceName}");
			}
		}

		/// <summary>
		/// Every exception is caught and logged at debug level, so callers never see a delete
		/// failure.
		/// </summary>
		private void TryDeleteFile(string fileNameAndPath)
		{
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
			catch (Exception e)
			{
				LogManager.WriteDebug($"error attempting to delete file {fileNameAndPath}, error was {e.Message}");
			}
		}

		/// <summary>
		/// Returns early unless PreInstallVhdDriver is set and the OS is Win7 or Win2008R2.
		/// Otherwise it clears the previous VHD and mount folder, recreates an empty mount folder
		/// and hands off to the three-argument overload.
		/// </summary>
		[Log]
		internal virtual void CreateAndMountVhd(string vhdFileNameAndPath, string vhdMountPath)
		{
			if (!ConfigurationManager.PreInstallVhdDriver)
			{
				LogManager.WriteDebug("skipping, PreInstallVhdDriver == false");
				return;
			}

			if (ComputerInfo.OsVersion != OsVersion.Win7 && ComputerInfo.OsVersion != OsVersion.Win2008R2)
			{
				LogManager.WriteDebug("skipping, OsVersion is not Win7 or Win2008R2");
				return;
			}

			string pathToExe = Path.Combine(ConfigurationManager.DestinationPathCalculated, SubFolderName);

			// Unmounts only when both the file and the mount folder exist. A file without a folder
			// is simply deleted below.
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
				// Recursive delete, so leftover content in the mount folder is removed too.
				DirectoryManager.Delete(vhdMountPath, true);
			}

			if (!DirectoryManager.Exists(vhdMountPath))
			{
				DirectoryManager.CreateDirectory(vhdMountPath);
			}

			CreateAndMountVhd(pathToExe, vhdFileNameAndPath, vhdMountPath);
		}

		/// <summary>
		/// Asks _vhdExeCommand to unmount, passing the fixed folder for both path arguments, then
		/// deletes the VHD file if it remains after a 500 ms pause. No failure escapes, so callers
		/// always continue their cleanup.
		/// </summary>
		[Log]
		internal virtual void UnmountVhd(string pathToExe, string vhdFileNameAndPath)
		{
			try
			{
				string path = @"c:\windows\temp\ProfileUnity";
				LogManager.WriteDebug("path = " + path);
				LogManager.WriteDebug(Directory.Exists(path) ? "path exists" : "path doesnt exist");
				LogManager.WriteDebug("vhdFileNameAndPath = " + vhdFileNameAndPath);
				LogManager.WriteDebug(File.Exists(vhdFileNameAndPath) ? "vhdFileNameAndPath exists" : "vhdFileNameAndPath doesnt exist");
				_vhdExeCommand.Unmount(vhdFileNameAndPath, true, path, path);

				if (File.Exists(vhdFileNameAndPath))
				{
					try
					{
						System.Threading.Thread.Sleep(500);
						LogManager.WriteDebug("deleting vhdFileNameAndPath = " + vhdFileNameAndPath);
						File.Delete(vhdFileNameAndPath);
					}
					catch
					{
						LogManager.WriteDebug("error deleting vhdFileNameAndPath = " + vhdFileNameAndPath);
					}
				}
			}
			catch (Exception e)
			{
				LogManager.WriteWarning("there was a failure attempting to unmount the vhd: " + e.Message);
			}
		}

		/// <summary>
		/// Unmounts any existing file, tries to remove the mount folder, creates the mount folder,
		/// ensures %temp%\ProfileUnity exists, then creates and mounts the VHD. Errors from the
		/// create and mount calls become warnings. The CreateDirectory call before the try block is
		/// not guarded.
		/// </summary>
		[Log]
		internal virtual void CreateAndMountVhd(string pathToExe, string vhdFileNameAndPath, string vhdMountPath)
		{
			if (File.Exists(vhdFileNameAndPath))
			{
				UnmountVhd(pathToExe, vhdFileNameAndPath);
			}

			if (Directory.Exists(vhdMountPath))
			{
				try
				{
					LogManager.WriteDebug("deleting vhdMountPath = " + vhdMountPath);
					// Without the recursive flag only an empty folder is removed. A non-empty one
					// throws, the error is logged, and CreateDirectory below keeps the existing
					// folder.
					Directory.Delete(vhdMountPath);
					System.Threading.Thread.Sleep(500);
				}
				catch
				{
					LogManager.WriteDebug("error deleting vhdMountPath = " + vhdMountPath);
				}
			}

			LogManager.WriteDebug("creating vhdMountPath = " + vhdMountPath);
			Directory.CreateDirectory(vhdMountPath);

			try
			{
				// When the temp variable is unset, Path.Combine("", "ProfileUnity") yields the
				// relative path "ProfileUnity", which resolves against the current directory.
				string path = Path.Combine(Environment.GetEnvironmentVariable("temp") ?? "", "ProfileUnity");

				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				_vhdExeCommand.Create(vhdFileNameAndPath, 1, true, false, null, path);
				_vhdExeCommand.Mount(vhdFileNameAndPath, vhdMountPath, path);
			}
			catch (Exception e)
			{
				LogManager.WriteWarning("there was a failure attempting to create and mount the vhd: " + e.Message);
			}
		}

		/// <summary>
		/// Names the two credential DLLs whose extraction is allowed to fail.
		/// </summary>
		[Log(Args = true)]
		protected override void DeployDecompressAllFiles(string sourceZipFileNameAndPath, string destinationPath)
		{
			DeployDecompressAllFiles(sourceZipFileNameAndPath, destinationPath, new[] { @"brisatec_cred_mgr64.dll", @"brisatec_cred_mgr.dll" });
		}

		/// <summary>
		/// Tries the base bulk extraction first and falls back to entry-by-entry extraction after
		/// any exception. An entry on the tolerated list is skipped with a warning. Any other
		/// failure rethrows with its stack trace and stops the remaining entries, and entries
		/// already extracted stay on disk.
		/// </summary>
		private void DeployDecompressAllFiles(string sourceZipFileNameAndPath, string destinationPath, string[] fileNamesItsOkNotToExtractSuccessfully)
		{
			try
			{
				base.DeployDecompressAllFiles(sourceZipFileNameAndPath, destinationPath);
			}
			catch (Exception)
			{
				LogManager.WriteWarning("unable to extract all files, attempting file by file extraction");

				foreach (string fileName in CompressionManager.ArchiveFileNames(sourceZipFileNameAndPath))
				{
					try
					{
						// Extracting one entry at a time keeps a tolerated failure from blocking
						// the rest of the archive.
						CompressionManager.DecompressFiles(sourceZipFileNameAndPath, destinationPath, new[] { fileName });
					}
					catch (Exception)
					{
						// The match is a case-insensitive suffix test. For example,
						// "x64\Brisatec_Cred_Mgr64.DLL" matches "brisatec_cred_mgr64.dll", so the
						// failure is tolerated.
						if (!string.IsNullOrEmpty(fileNamesItsOkNotToExtractSuccessfully.FirstOrDefault((string x) => fileName.ToLowerInvariant().EndsWith(x.ToLowerInvariant()))))
						{
							LogManager.WriteWarning("unable to extract file " + fileName + ", but extraction will continue");
						}
						else
						{
							LogManager.WriteError("unable to extract file " + fileName + ", will error out");
							throw;
						}
					}
				}
			}
		}
	}
}
