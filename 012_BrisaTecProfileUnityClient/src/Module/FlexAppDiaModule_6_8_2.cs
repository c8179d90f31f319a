/*
 * Attaches and detaches application VHD packages for a user session. Logon either hands the work
 * to a separate async process or, inside that process, runs a cleanup pass and then a logon pass;
 * Logoff runs the cleanup pass with realLogoff set. Each pass turns the filtered FlexAppDia
 * entries into Package records of derived paths and copies cloud or cache-mode files into each
 * package's child directory. It then picks JIT playback or a mounted child VHD for each package
 * and replays or reverses the content. LoadMachineData must run first, because the flags, session
 * id and batch tuning it fills steer every later step. On multi-user hosts each package's work
 * runs under a global mutex, and per-user token files count who still uses the package.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Credential.LwCloud;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module
{
	/// <summary>
	/// The only state kept between calls is the set of fields filled by LoadMachineData, and each
	/// Logon or Logoff pass reloads them before it touches any package.
	/// </summary>
	internal class FlexAppDiaModule_6_8_2 : IFlexAppDiaModule_6_8_2
	{
		/// <summary>
		/// Retry limits shared by CreateChildVhd, MountChildVhd, MountChildVhdsInBulk and
		/// TryDelete: five attempts with 5000 ms between them. ReplayPackage uses its own larger
		/// count and a randomized delay.
		/// </summary>
		private const int MaxTries = 5;
		private const int SleepBetweenTriesInMs = 5000;
		private readonly IAppPaths _appPaths;
		private readonly AzureCredential _azureCredential;
		private readonly ICommandLineManager _commandLineManager;
		private readonly IComputerInfo _computerInfo;
		private readonly ICloudFileSystemReadOnly _fileSystem;
		private readonly IFilterModule _filterModule;
		private readonly IFlexAppDiaSettings _flexAppDiaSettings;
		private readonly IFlexAppDiaShortcutManager _flexAppDiaShortcutManager;
		private readonly GoogleCredential _googleCredential;
		private readonly IHashManager _hashManager;
		private readonly ILogManager _logManager;
		private readonly IBrisatecContainerService _brisatecContainerService;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IPhotonAgentService _photonAgentService;
		private readonly IPlayerExeCommand _playerExeCommand;
		private readonly IProuNetClientService _prouNetClientService;
		private readonly IProuNetCmdService _prouNetCmdService;
		private readonly S3Configuration _s3Configuration;
		private readonly S3Credential _s3Credential;
		private readonly ISettingsManager _settingsManager;
		private readonly IShortcutCleanupExe _shortcutCleanupExe;
		private readonly IVhdExeCommand _vhdExeCommand;
		private readonly ISecondaryPath _secondaryPath;
		private readonly IRegistryManager _registryManager;
		/// <summary>
		/// Batch tuning filled by LoadPerformanceTuning. A batch size below zero means one item at
		/// a time, zero means all items in parallel, and a positive size means parallel groups of
		/// that size. Waits are in milliseconds, and only values above zero cause a sleep.
		/// </summary>
		private int _diaCreateChildBatchSize;
		private int _diaCreateChildBatchWait;
		private int _diaCreateChildWaitAfter;
		private int _diaLogoffBatchSize;
		private int _diaLogoffBatchWait;
		private int _diaLogonBatchSize;
		private int _diaLogonBatchWait;
		private int _diaMountBatchSize;
		private int _diaMountBatchWait;
		/// <summary>
		/// A mount bulk value above 1 makes LogonPackagesInBulk mount that many child VHDs per call
		/// into a shared bulk directory. With that set, a replay bulk value of exactly 1 replays
		/// each bulk root rather than its subfolders.
		/// </summary>
		private int _diaMountInBulk;
		private int _diaMountWaitAfter;
		private int _diaReplayBatchSize;
		private int _diaReplayBatchWait;
		private int _diaReplayInBulk;
		private int _diaReplayWaitAfter;
		private int _diaReverseBatchSize;
		private int _diaReverseBatchWait;
		private int _diaReverseWaitAfter;
		/// <summary>
		/// Machine flags set by LoadMachineData. They decide package locking and token counting,
		/// session-locked replay, and whether HardReverse restarts services.
		/// </summary>
		private bool _isClientServiceInstalled;
		private bool _isContainerServiceRunning;
		private bool _isMultiUserEnv;
		private bool _isPhotonAgentServiceInstalled;
		private bool _isUserSameAsClientService;
		/// <summary>
		/// Stays -1 until LoadSessionId runs. ReplayPackage also passes -1 to JitPlayback whenever
		/// GetSessionLock is false.
		/// </summary>
		private int _sessionId = -1;

		/// <summary>
		/// Only stores the injected collaborators. No file, registry or service work happens until
		/// Logon or Logoff is called.
		/// </summary>
		public FlexAppDiaModule_6_8_2(
			ILogManager logManager,
			ICloudFileSystemReadOnly fileSystem,
			IFilterModule filterModule,
			IVhdExeCommand vhdExeCommand,
			IPlayerExeCommand playerExeCommand,
			IComputerInfo computerInfo,
			ISettingsManager settingsManager,
			IModuleErrorHandler moduleErrorHandler,
			ICommandLineManager commandLineManager,
			IAppPaths appPaths,
			IBrisatecContainerService brisatecContainerService,
			IHashManager hashManager,
			IProuNetClientService prouNetClientService,
			IFlexAppDiaShortcutManager flexAppDiaShortcutManager,
			IShortcutCleanupExe shortcutCleanupExe,
			IFlexAppDiaSettings flexAppDiaSettings,
			IPhotonAgentService photonAgentService,
			S3Credential s3Credential,
			S3Configuration s3Configuration,
			AzureCredential azureCredential,
			GoogleCredential googleCredential,
			IProuNetCmdService prouNetCmdService,
			ISecondaryPath secondaryPath,
			IRegistryManager registryManager)
		{
			_logManager = logManager;
			_fileSystem = fileSystem;
			_filterModule = filterModule;
			_vhdExeCommand = vhdExeCommand;
			_playerExeCommand = playerExeCommand;
			_computerInfo = computerInfo;
			_settingsManager = settingsManager;
			_moduleErrorHandler = moduleErrorHandler;
			_commandLineManager = commandLineManager;
			_appPaths = appPaths;
			_brisatecContainerService = brisatecContainerService;
			_hashManager = hashManager;
			_prouNetClientService = prouNetClientService;
			_flexAppDiaShortcutManager = flexAppDiaShortcutManager;
			_shortcutCleanupExe = shortcutCleanupExe;
			_flexAppDiaSettings = flexAppDiaSettings;
			_photonAgentService = photonAgentService;
			_s3Credential = s3Credential;
			_s3Configuration = s3Configuration;
			_azureCredential = azureCredential;
			_googleCredential = googleCredential;
			_prouNetCmdService = prouNetCmdService;
			_secondaryPath = secondaryPath;
			_registryManager = registryManager;
		}

		/// <summary>
		/// The DIA work runs only if at least one entry passes its filter. The shortcut cleanup at
		/// the end runs either way, unless the photon agent service is installed.
		/// </summary>
		public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
		{
			if (ShouldProcessingBePerformed(flexAppDias)) {
				// The spawned process has AsyncModule set, so it does the real work here. The
				// calling process takes the else branch and only launches that process.
				if (_settingsManager.AsyncModule) {
					// LaunchModuleInSeparateAsyncProcess passes a GUID-named temporary copy of the
					// ini as /Ini, and the ini file named by the settings is removed at this
					// point.
					if (_settingsManager.AsyncModule) {
						if (File.Exists(_settingsManager.Ini)) {
							File.Delete(_settingsManager.Ini);
						}
					}

					LoadMachineData();
					// On a single-user machine, anything left from these DIAs is reversed and
					// detached first. realLogoff is false here, so HardReverse skips its service
					// restarts and the shortcut targets are kept. Multi-user hosts skip this step
					// because other sessions may hold the same packages.
					if (!_isMultiUserEnv) LogoffDias(flexAppDias, iniFileNameAndPathHash, false);
					else _logManager.WriteDebug("_isMultiUserEnv==true, skipping prelogon logoff");
					LogonDias(flexAppDias, iniFileNameAndPathHash);
					// Shortcut targets are registered only after the packages are attached.
					ManageShortcuts(flexAppDias, iniFileNameAndPathHash);
				}
				else LaunchModuleInSeparateAsyncProcess();
			}

			// This check does not depend on LoadMachineData, so it also applies when no DIA passed
			// the filter or when the work was handed to the async process.
			if (_photonAgentService.IsInstalled()) {
				_logManager.WriteDebug("appstream detected, will not run shortcut cleanup");
				return;
			}

			_shortcutCleanupExe.RunAsync();
		}

		/// <summary>
		/// Cleanup with realLogoff set, so HardReverse may restart services and the shortcut
		/// targets registered at logon are removed.
		/// </summary>
		public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
		{
			if (ShouldProcessingBePerformed(flexAppDias)) {
				LoadMachineData();
				LogoffDias(flexAppDias, iniFileNameAndPathHash, true);
			}
		}

		/// <summary>
		/// Returns true when at least one entry's filter passes. An empty list returns false before
		/// any filter is evaluated; entries without packages are dropped later by ProcessFilters.
		/// </summary>
		private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
		{
			if (!flexAppDias.Any()) return false;

			return flexAppDias.Any(x => _filterModule.Process(x.Filter));
		}

		/// <summary>
		/// Logon pass. It filters the DIAs, prepares the mount root, builds Package records, stages
		/// cloud files, chooses JIT or mount for each package, then attaches them. Multi-user hosts
		/// handle every package one by one under locks. Single-user hosts attach JIT packages
		/// individually and mount the rest in bulk.
		/// </summary>
		[Log(Level = MessageLevel.Info)]
		protected virtual void LogonDias(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
		{
			flexAppDias = ProcessFilters(flexAppDias);
			if (flexAppDias == null || flexAppDias.Count == 0) {
				_logManager.WriteDebug("no flexappdias, will not process");
				return;
			}

			// Uses the flag captured by LoadMachineData, so the service is started at most once
			// per pass.
			if (!_isContainerServiceRunning)
				_brisatecContainerService.Start();

			HideOldRootMountDirs();

			CreateAndHideRootMountDir();

			var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);

			// GetCloudPackages must come before the JIT decision, because CalcuatePackagesUseJit
			// reads the package xml from the local path that GetCloudPackages puts into
			// PackageXmlFile.
			GetCloudPackages(packages);
			CalcuatePackagesUseJit(packages, true);
			// Puts JIT packages first, keeping the original order within each group.
			packages = SortPackages(packages);
			LogPackages(packages);

			if (_isMultiUserEnv) {
				LogonPackages(packages);
			}
			else {
				// Example: four packages where two resolved to JIT. The two JIT packages go
				// through LogonPackage one by one, and the other two go through
				// LogonPackagesInBulk.
				var packagesUseJit = packages.Where(x => x.UseJitCalcuated).ToList();
				var packagesUseMount = packages.Where(x => !x.UseJitCalcuated).ToList();

				LogonPackages(packagesUseJit);

				// A single mount package takes the per-package path into its own ChildMountDir.
				// Zero or several go to the bulk path, which returns at once on an empty list.
				if (packagesUseMount.Count == 1) {
					LogonPackages(packagesUseMount);
				}
				else {
					LogonPackagesInBulk(packagesUseMount);
				}
			}

			// Sets the Validate setting in the JitCut config to True after every package has been
			// handled.
			SetJitCutConfig(_appPaths.JitCutExeConfig, true);
		}

		[Log]
		protected virtual void LogonPackages(List<Package> packages)
		{
			// Uses the logon batch tuning. LogonPackage catches its own exceptions, so one failing
			// package does not stop the others.
			ForEach(_diaLogonBatchSize, _diaLogonBatchWait, packages, LogonPackage);
		}

		/// <summary>
		/// Attaches one package: it creates the child VHD, mounts it (skipped for JIT), and
		/// replays. Any exception is logged and swallowed, so callers never see a failure from this
		/// method.
		/// </summary>
		[Log]
		protected virtual void LogonPackage(Package package)
		{
			try {
				// The named mutex serializes sessions working on the same parent VHD. The token
				// file written last records that this user now depends on the attached package.
				if (_isMultiUserEnv) {
					LockPackage(package, () => {
						//create child vhd
						//mount
						//replay
						//write token
						CreateChildVhd(package);
						MountChildVhd(package);
						ReplayPackage(package);
						WriteUserToken(package);
					});
				}
				else {
					//create child vhd
					//mount
					//replay
					CreateChildVhd(package);
					MountChildVhd(package);
					ReplayPackage(package);
				}
			}
			catch (Exception ex) {
				_logManager.WriteError(ex);
			}
		}

		/// <summary>
		/// Bulk attach for non-JIT packages. Each stage only passes on the packages that succeeded
		/// in the stage before. Packages that fail are detached and tried once more through the
		/// per-package LogonPackage path, which mounts into ChildMountDir rather than a bulk
		/// directory.
		/// </summary>
		[Log]
		protected virtual void LogonPackagesInBulk(List<Package> packages)
		{
			if (packages == null || packages.Count == 0) {
				_logManager.WriteDebug("no packages, will not process");
				return;
			}

			//create child vhds
			var successfulPackages = CreateChildVhds(packages);

			//mount child vhds
			if (_diaMountInBulk > 1) {
				successfulPackages = MountChildVhdsInBulk(successfulPackages);
			}
			else {
				successfulPackages = MountChildVhds(successfulPackages);
			}

			//replay
			if (_diaMountInBulk <= 1) {
				ForEach(_diaReplayBatchSize, _diaReplayBatchWait, successfulPackages.Select(x => x.ChildMountDir).ToList(), ReplayDirectory);
			}
			else if (_diaReplayInBulk == 1) {
				ReplayPackagesInBulkFromRoot(successfulPackages);
			}
			else {
				ReplayPackagesInBulkFromSubDir(successfulPackages);
			}

			//some packages may have failed, check to see if need to rerun batch
			var packagesThatNeedToBeReran = packages.Except(successfulPackages).ToList();
			if (packagesThatNeedToBeReran.Count > 0) {
				_logManager.WriteWarning("some packages failed to playback, attempting to clean up...");
				//god old jitplayback might be active, try to stop that and reverse all for a reset
				ReversePackagesInBulk(packagesThatNeedToBeReran);

				// LogoffPackage unmounts by child VHD file and deletes the child directory, so the
				// retry in LogonPackage starts by creating a new child VHD.
				packagesThatNeedToBeReran.ForEach(LogoffPackage);

				DeleteBulkMountDirs(packagesThatNeedToBeReran);
				_logManager.WriteWarning("attempting one more time to playback failed packages...");

				packagesThatNeedToBeReran.ForEach(LogonPackage);
			}
		}

		/// <summary>
		/// Cleanup pass, used before logon (realLogoff false) and at logoff (realLogoff true). It
		/// rebuilds the same Package records as logon and does not create shadows. It reverses bulk
		/// directories, detaches each package, removes the bulk directories, then may restart
		/// services and clear shortcut targets.
		/// </summary>
		[Log(Level = MessageLevel.Info)]
		protected virtual void LogoffDias(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool realLogoff)
		{
			flexAppDias = ProcessFilters(flexAppDias);
			if (flexAppDias == null || flexAppDias.Count == 0) {
				_logManager.WriteDebug("no flexappdias, will not process");
				return;
			}

			

			if (!_isContainerServiceRunning)
				_brisatecContainerService.Start();

			var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);

			// createShadow is false, but the local paths are still rewritten, so reverse, unmount
			// and delete hit the same files that logon used.
			GetCloudPackages(packages, false);
			CalcuatePackagesUseJit(packages, false);

			LogPackages(packages);

			// Bulk directories are reversed first, because LogoffPackage only reverses each
			// package's own ChildMountDir.
			ReversePackagesInBulk(packages);

			LogoffPackages(packages);

			DeleteBulkMountDirs(packages);

			HardReverse(realLogoff);

			if (realLogoff) _flexAppDiaShortcutManager.RemoveValidTargets();
		}

		/// <summary>
		/// Uses the logoff batch tuning. TryWarn inside LogoffPackage keeps each step's failure
		/// from stopping the remaining steps.
		/// </summary>
		[Log]
		protected virtual void LogoffPackages(List<Package> packages)
		{
			ForEach(_diaLogoffBatchSize, _diaLogoffBatchWait, packages, LogoffPackage);
		}

		/// <summary>
		/// Only packages that went through GetCloudPackages (cloud types or cache mode) had a
		/// shadow created. ParentVhdFile then holds the local shadow path that DeleteShadowVhd is
		/// given.
		/// </summary>
		[Log]
		protected virtual void CleanupShadowedVhd(Package package)
		{
			if ((package.PackageType == PackageType.Cloud) || (package.PackageType == PackageType.LwCloud) || package.UseCacheMode) {
				_brisatecContainerService.DeleteShadowVhd(package.ParentVhdFile);
			}
		}

		/// <summary>
		/// Detaches one package in the order reverse, unmount, delete child directory, remove
		/// shadow. Each step is wrapped in TryWarn, so a failed reverse still lets the VHD be
		/// unmounted and deleted.
		/// </summary>
		[Log]
		protected virtual void LogoffPackage(Package package)
		{
			if (_isMultiUserEnv) {
				LockPackage(package, () => {
					//remove token
					//if token count == 0
					//reverse
					//unmount
					//delete
					DeleteUserToken(package);
					// Example: users A and B both logged on, so A.token and B.token exist. A's
					// logoff deletes A.token, counts 1 and leaves the package attached for B. B's
					// logoff counts 0 and tears it down.
					var usage = CountUserTokens(package);
					if (usage > 0) {
						_logManager.WriteDebug(string.Format("package usage is {0}, dont need to uninstall", usage));
						return;
					}

					//cleanup shadow vhd
					TryWarn(() => ReversePackage(package));
					TryWarn(() => UnmountChildVhd(package));
					TryWarn(() => DeleteChildVhd(package));
					TryWarn(() => CleanupShadowedVhd(package));
				});
			}
			else {
				//reverse
				//unmount
				//delete
				TryWarn(() => ReversePackage(package));
				TryWarn(() => UnmountChildVhd(package));
				TryWarn(() => DeleteChildVhd(package));
				TryWarn(() => CleanupShadowedVhd(package));
			}
		}

		/// <summary>
		/// Reads the package xml of every package in the given DIAs and registers them with the
		/// shortcut manager as valid shortcut targets. The entries are not filtered again here,
		/// unlike LogonDias. Cloud xmls are downloaded into the child directory when missing.
		/// </summary>
		[Log(Level = MessageLevel.Info)]
		protected virtual void ManageShortcuts(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
		{
			if (flexAppDias == null || flexAppDias.Count == 0) {
				_logManager.WriteDebug("no flexappdias, will not process");
				return;
			}

			List<PackageXml> packageXmls = GatherPackageXmls(flexAppDias, iniFileNameAndPathHash);

			if (packageXmls == null || packageXmls.Count == 0) {
				_logManager.WriteDebug("no package xmls, will not process");
				return;
			}

			_logManager.WriteDebug("package xmls:");
			// Links may be null in a package xml, hence the null-conditional.
			packageXmls.ForEach(x => {
				_logManager.WriteDebug("   " + x.DisplayName);
				x.Links?.ForEach(y => {
					_logManager.WriteDebug("      " + y.Location);
				});
			});
			_flexAppDiaShortcutManager.AddToValidTargets(packageXmls);
		}

		/// <summary>
		/// Keeps entries whose filter passes and that list at least one package, in their original
		/// order. An empty input gives an empty list.
		/// </summary>
		[Log]
		protected virtual IList<FlexAppDia> ProcessFilters(IList<FlexAppDia> flexAppDias)
		{
			var newFlexAppDias = new List<FlexAppDia>();

			var count = 0;
			foreach (var flexAppDia in flexAppDias) {
				if (!_filterModule.Process(flexAppDia.Filter)) {
					// The number logged is how many entries have been kept so far, since count
					// only rises for kept entries.
					_logManager.WriteDebug(string.Format("Filter == false, will not process flexappdia {0}", count));
					continue;
				}

				if (flexAppDia.FlexAppPackages == null || flexAppDia.FlexAppPackages.Count == 0) {
					_logManager.WriteDebug(string.Format("no packages, will not process flexappdia {0}", count));
					continue;
				}

				newFlexAppDias.Add(flexAppDia);
				count++;
			}

			return newFlexAppDias;
		}

		[Log]
		protected virtual void LogPackages(List<Package> packages)
		{
			packages.ForEach(_logManager.WriteDebug);
		}

		/// <summary>
		/// OrderByDescending on a bool puts true before false, and LINQ ordering is stable, so
		/// relative order inside each group is kept.
		/// </summary>
		[Log]
		protected virtual List<Package> SortPackages(List<Package> packages)
		{
			return packages.OrderByDescending(x => x.UseJitCalcuated).ToList();
		}

		/// <summary>
		/// Hides the legacy mount roots and sets their ACLs. The work runs through the module error
		/// handler, so a failure there does not stop the logon pass.
		/// </summary>
		[Log]
		protected virtual void HideOldRootMountDirs()
		{
			_moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () => {
				foreach (string directory in _appPaths.FlexAppDiaTempOld) {
					if (Directory.Exists(directory)) {
						HideAndSetDirectoryPermissions(directory);
					}
				}
			});
		}

		/// <summary>
		/// Hidden attributes and ACLs are applied only when the root is created. An existing root
		/// is left as it is.
		/// </summary>
		[Log]
		protected virtual void CreateAndHideRootMountDir()
		{
			var mountRootDirectory = _appPaths.FlexAppDiaTemp;
			if (!Directory.Exists(mountRootDirectory))
			{
				_logManager.WriteDebug("creating mountRootDirectory=" + mountRootDirectory);
				Directory.CreateDirectory(mountRootDirectory);
				HideAndSetDirectoryPermissions(mountRootDirectory);
			}
		}

		/// <summary>
		/// Must run before any package work. The later steps read these fields rather than querying
		/// again, and LoadPerformanceTuning replaces the -9999 "not set" values from
		/// TranslateTuning with usable defaults.
		/// </summary>
		[Log]
		protected virtual void LoadMachineData()
		{
			LoadIsMultiUserEnv();
			LoadClientServiceData();
			LoadSessionId();
			LoadPerformanceTuning();
			LoadIsContainerServiceRunning();
			LoadIsPhotonAgentServiceInstalled();
		}

		/// <summary>
		/// A machine with the Remote Desktop Services role counts as multi-user, which turns on
		/// package locking and user tokens.
		/// </summary>
		[Log]
		protected virtual void LoadIsMultiUserEnv()
		{
			_isMultiUserEnv = _computerInfo.IsRemoteDesktopServicesRoleInstalled;

			_logManager.WriteDebug(string.Format("_isMultiUserEnv={0}", _isMultiUserEnv));
		}

		/// <summary>
		/// These two flags feed GetSessionLock and HardReverse.
		/// </summary>
		[Log]
		protected virtual void LoadClientServiceData()
		{
			_isClientServiceInstalled = _prouNetClientService.IsInstalled();
			_isUserSameAsClientService = _prouNetClientService.IsUserSameAsService();

			_logManager.WriteDebug(string.Format("_isClientServiceInstalled={0}", _isClientServiceInstalled));
			_logManager.WriteDebug(string.Format("_isUserSameAsClientService={0}", _isUserSameAsClientService));
		}

		[Log]
		protected virtual void LoadSessionId()
		{
			// The Windows session of this process, passed to JitPlayback and CreateShadowVhd.
			_sessionId = Process.GetCurrentProcess().SessionId;

			_logManager.WriteDebug(string.Format("_sessionId={0}", _sessionId));
		}

		[Log]
		protected virtual void LoadIsContainerServiceRunning()
		{
			_isContainerServiceRunning = _brisatecContainerService.IsRunning();

			_logManager.WriteDebug(string.Format("_isContainerServiceRunning={0}", _isContainerServiceRunning));
		}

		[Log]
		protected virtual void LoadIsPhotonAgentServiceInstalled()
		{
			_isPhotonAgentServiceInstalled = _photonAgentService.IsInstalled();

			_logManager.WriteDebug(string.Format("_isPhotonAgentServiceInstalled={0}", _isPhotonAgentServiceInstalled));
		}

		/// <summary>
		/// Parses each tuning string and clamps anything below -1 (including the -9999 "not set"
		/// value) to a default: -1 for batch size (one at a time) and 0 for waits. Example:
		/// "BatchSize=4;BatchWait=500" for create-child gives size 4 and wait 500, with waitafter
		/// clamped to 0.
		/// </summary>
		[Log]
		protected virtual void LoadPerformanceTuning()
		{
			var diaCreateChildTuning = _flexAppDiaSettings.DiaCreateChildTuning;
			TranslateTuning(diaCreateChildTuning, out var _, out _diaCreateChildBatchSize, out _diaCreateChildBatchWait, out _diaCreateChildWaitAfter);
			// A value of exactly -1 passes through unchanged. ForEach treats it as sequential, and
			// the sleeps only fire on values above zero.
			if (_diaCreateChildBatchSize < -1) _diaCreateChildBatchSize = -1;
			if (_diaCreateChildBatchWait < -1) _diaCreateChildBatchWait = 0;
			if (_diaCreateChildWaitAfter < -1) _diaCreateChildWaitAfter = 0;

			_logManager.WriteDebug("DiaCreateChildTuning=" + diaCreateChildTuning);
			_logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}, waitafter={2}",
				_diaCreateChildBatchSize,
				_diaCreateChildBatchWait,
				_diaCreateChildWaitAfter));

			var diaMountTuning = _flexAppDiaSettings.DiaMountTuning;
			TranslateTuning(diaMountTuning, out _diaMountInBulk, out _diaMountBatchSize, out _diaMountBatchWait, out _diaMountWaitAfter);
			// If the mount bulk value is not set, it defaults to 10 child VHDs per bulk mount
			// call.
			if (_diaMountInBulk < -1) _diaMountInBulk = 10;
			if (_diaMountBatchSize < -1) _diaMountBatchSize = -1;
			if (_diaMountBatchWait < -1) _diaMountBatchWait = 0;
			if (_diaMountWaitAfter < -1) _diaMountWaitAfter = 0;

			_logManager.WriteDebug("DiaMountTuning=" + diaMountTuning);
			_logManager.WriteDebug(string.Format("bulk={0}, batchsize={1}, batchwait={2}, waitafter={3}",
				_diaMountInBulk,
				_diaMountBatchSize,
				_diaMountBatchWait,
				_diaMountWaitAfter));

			var diaReplayTuning = _flexAppDiaSettings.DiaReplayTuning;
			TranslateTuning(diaReplayTuning, out _diaReplayInBulk, out _diaReplayBatchSize, out _diaReplayBatchWait, out _diaReplayWaitAfter);
			// If the replay bulk value is not set, it defaults to 0. After a bulk mount, this
			// makes LogonPackagesInBulk replay each subfolder of the bulk directories.
			if (_diaReplayInBulk < -1) _diaReplayInBulk = 0;
			if (_diaReplayBatchSize < -1) _diaReplayBatchSize = -1;
			if (_diaReplayBatchWait < -1) _diaReplayBatchWait = 0;
			if (_diaReplayWaitAfter < -1) _diaReplayWaitAfter = 0;

			_logManager.WriteDebug("DiaReplayTuning=" + diaReplayTuning);
			_logManager.WriteDebug(string.Format("bulk={0}, batchsize={1}, batchwait={2}, waitafter={3}",
				_diaReplayInBulk,
				_diaReplayBatchSize,
				_diaReplayBatchWait,
				_diaReplayWaitAfter));

			var diaReverseTuning = _flexAppDiaSettings.DiaReverseTuning;
			TranslateTuning(diaReverseTuning, out _, out _diaReverseBatchSize, out _diaReverseBatchWait, out _diaReverseWaitAfter);
			if (_diaReverseBatchSize < -1) _diaReverseBatchSize = -1;
			if (_diaReverseBatchWait < -1) _diaReverseBatchWait = 0;
			if (_diaReverseWaitAfter < -1) _diaReverseWaitAfter = 0;

			_logManager.WriteDebug("DiaReverseTuning=" + diaReverseTuning);
			_logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}, waitafter={2}",
				_diaReverseBatchSize,
				_diaReverseBatchWait,
				_diaReverseWaitAfter));

			// The logon and logoff strings only supply a batch size and a batch wait. Their bulk
			// and waitafter outputs are discarded.
			var diaLogonTuning = _flexAppDiaSettings.DiaLogonTuning;
			TranslateTuning(diaLogonTuning, out var _, out _diaLogonBatchSize, out _diaLogonBatchWait, out var _);
			if (_diaLogonBatchSize < -1) _diaLogonBatchSize = -1;
			if (_diaLogonBatchWait < -1) _diaLogonBatchWait = 0;

			_logManager.WriteDebug("DiaLogonTuning=" + diaLogonTuning);
			_logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}",
				_diaLogonBatchSize,
				_diaLogonBatchWait));

			var diaLogoffTuning = _flexAppDiaSettings.DiaLogoffTuning;
			TranslateTuning(diaLogoffTuning, out var _, out _diaLogoffBatchSize, out _diaLogoffBatchWait, out var _);
			if (_diaLogoffBatchSize < -1) _diaLogoffBatchSize = -1;
			if (_diaLogoffBatchWait < -1) _diaLogoffBatchWait = 0;

			_logManager.WriteDebug("DiaLogoffTuning=" + diaLogoffTuning);
			_logManager.WriteDebug(string.Format("batchsize={0}, batchwait={1}",
				_diaLogoffBatchSize,
				_diaLogoffBatchWait));
		}

		/// <summary>
		/// Builds one Package per FlexAppPackage with all local paths derived up front. Child paths
		/// are keyed on the hash of the parent VHD path, so every session and every pass maps the
		/// same parent to the same child directory, mount directory and mutex name.
		/// </summary>
		[Log]
		protected virtual List<Package> GatherPackages(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
		{
			var packages = new List<Package>();

			var count = 0;
			// The user's SID names the token file, so each user on a shared host has exactly one
			// token per package.
			var identity = (SecurityIdentifier)new NTAccount(WindowsIdentity.GetCurrent().Name).Translate(typeof(SecurityIdentifier));
			var userSid = identity.ToString();
			foreach (var flexAppDia in flexAppDias) {
				foreach (var flexAppPackage in flexAppDia.FlexAppPackages) {
					var package = new Package();
					// Example: VhdPath \\srv\apps and VhdName App.vhdx give App.package.xml and
					// App.package.ico beside the VHD, and child-App.vhd plus <sid>.token under the
					// hashed child directory. The hash is taken after GetAccessibleFile may have
					// swapped in a secondary path.
					var vhdNameNoExtension = Path.GetFileNameWithoutExtension(flexAppPackage.FlexAppPackage.VhdName);
					package.ParentVhdFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, flexAppPackage.FlexAppPackage.VhdName);
					package.PackageXmlFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, vhdNameNoExtension + ".package.xml");
					package.PackageIcoFile = _fileSystem.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, vhdNameNoExtension + ".package.ico");
					package.ParentVhdFile = _secondaryPath.GetAccessibleFile(package.ParentVhdFile, "ParentVhdFile");
					package.PackageXmlFile = _secondaryPath.GetAccessibleFile(package.PackageXmlFile, "PackageXmlFile");
					package.PackageIcoFile = _secondaryPath.GetAccessibleFile(package.PackageIcoFile, "PackageIcoFile");
					package.ParentVhdFileNameMd5 = _hashManager.HashString(package.ParentVhdFile);
					package.ChildVhdDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder, package.ParentVhdFileNameMd5);
					package.ChildVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir, "child-" + vhdNameNoExtension + ".vhd");
					package.UserTokenFile = _fileSystem.Path.Combine(package.ChildVhdDir, userSid + ".token");
					package.LocalPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir, vhdNameNoExtension + ".package.ico");
					package.UseJitRaw = flexAppPackage.UseJit;
					package.UseJitCalcuated = false;
					package.PackageXml = null;
					package.UseCacheMode = flexAppPackage.FlexAppPackage.UseCacheMode;
					package.ChildMountDir = _fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, package.ParentVhdFileNameMd5);
					package.BulkMountDir = _fileSystem.Path.Combine(_fileSystem.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, iniFileNameAndPathHash), count.ToString());
					package.PackageType = (PackageType)flexAppPackage.FlexAppPackage.PackageType;
					// BulkMountDir is <mount root>\<ini hash>\<DIA index>. All packages of one DIA
					// share a bulk directory, and different DIAs get different ones.
					packages.Add(package);
				}

				// The index rises once per DIA, not once per package.
				count++;
			}

			return packages;
		}

		/// <summary>
		/// Used only by the shortcut path. For cloud paths it points PackageXmlFile at a copy in
		/// the child directory, downloading it once. A failure for one package is logged, and its
		/// PackageXmlFile may then still name the remote path.
		/// </summary>
		[Log]
		protected virtual void GetCloudPackageXmls(List<Package> packages)
		{
			foreach (var package in packages) {
				try {
					var isCloud = _fileSystem.Path.IsCloud(package.ParentVhdFile);
					if (isCloud) {
						_logManager.WriteDebug("GetCloudPackageXmlsL: Cloud package type detected; vhd path : " + package.ParentVhdFile);
						// Takes the text after the last separator, with forward slashes treated as
						// backslashes. Example: a remote key ending in apps/App.package.xml
						// becomes <ChildVhdDir>\App.package.xml.
						var localPackageXmlFile = _fileSystem.Path.Combine(package.ChildVhdDir,
							package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));
						//already downloaded
						if (File.Exists(localPackageXmlFile)) {
							_logManager.WriteDebug("GetCloudPackageXmls: file already exists locally; nothing to download from the cloud.");
							package.PackageXmlFile = localPackageXmlFile;
							continue;
						}

						package.PackageXmlFile = PathUtil.FixCloudPathIdentifier(package.PackageXmlFile);

						DownloadRemoteFile(localPackageXmlFile, package.PackageXmlFile);
						package.PackageXmlFile = localPackageXmlFile;
					}
				}
				catch (Exception ex) {
					_logManager.WriteWarning("GetCloudPackageXmls: Error with " + package.ParentVhdFile + ": " + ex.GetType().Name +
					                         " " + ex.Message + ", will not gather cloud xml");
				}
			}
		}

		/// <summary>
		/// Copies the package xml and ico for cloud and cache-mode packages into the child
		/// directory. It then rewrites ParentVhdFile, PackageXmlFile and PackageIcoFile to local
		/// paths, and with createShadow it asks the container service for a shadow of the remote
		/// VHD at that local path. Plain share packages are left untouched.
		/// </summary>
		[Log(Args = true)]
		protected virtual void GetCloudPackages(List<Package> packages, bool createShadow = true)
		{
			foreach (var package in packages) {
				var isCloud = _fileSystem.Path.IsCloud(package.ParentVhdFile);
				if (isCloud) {
					_logManager.WriteDebug(string.Format("Cloud package type ({0}) detected; vhd path : {1}", package.PackageType, package.ParentVhdFile));

					// Downloads happen only when the local copy is missing, so repeated passes
					// reuse what an earlier pass fetched.
					var localPackageXmlFile = _fileSystem.Path.Combine(package.ChildVhdDir,
						package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.CurrentCulture) + 1));
					//already downloaded
					if (!File.Exists(localPackageXmlFile))
						DownloadRemoteFile(localPackageXmlFile, package.PackageXmlFile);

					var localPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir,
						package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.CurrentCulture) + 1));
					//already downloaded
					if (!File.Exists(localPackageIcoFile))
						DownloadRemoteFile(localPackageIcoFile, package.PackageIcoFile);

					//we cant use the cloud bucket / file name path for the parent vhd for vhd commands
					//so find the local vhd path by change remote path to local and using child-mount-point dir
					var remoteVhdPath = package.ParentVhdFile.Replace("\\", "/");

					package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir,
						package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));

					package.PackageXmlFile = localPackageXmlFile;
					package.PackageIcoFile = localPackageIcoFile;

					// If no xml could be staged, the package keeps its rewritten paths but gets no
					// PackageXml and no shadow. CalcuatePackagesUseJit will then choose the mount
					// path.
					if (!File.Exists(package.PackageXmlFile)) {
						_logManager.WriteWarning("Could not locate a valid local PackageXml file (" + package.PackageXmlFile + ")");
						continue;
					}

					if (package.PackageXml == null)
						package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);

					if (createShadow)
						CreateShadowForDisk(remoteVhdPath, package);
				}
				else if (package.UseCacheMode) {
					// Cache mode applies the same local rewrite to non-cloud paths. It downloads
					// without trying secondary paths and keeps the remote VHD path as given.
					_logManager.WriteDebug("Cache Mode detected; vhd path : " + package.ParentVhdFile);

					var localPackageXmlFile = _fileSystem.Path.Combine(package.ChildVhdDir,
						package.PackageXmlFile.Substring(package.PackageXmlFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.CurrentCulture) + 1));
					//already downloaded
					if (!File.Exists(localPackageXmlFile))
						DownloadRemoteFile(localPackageXmlFile, package.PackageXmlFile, false);

					var localPackageIcoFile = _fileSystem.Path.Combine(package.ChildVhdDir,
						package.PackageIcoFile.Substring(package.PackageIcoFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.CurrentCulture) + 1));
					//already downloaded
					if (!File.Exists(localPackageIcoFile))
						DownloadRemoteFile(localPackageIcoFile, package.PackageIcoFile, false);

					//we cant use the cloud bucket / file name path for the parent vhd for vhd commands
					//so find the local vhd path by change remote path to local and using child-mount-point dir
					var remoteVhdPath = package.ParentVhdFile;

					package.ParentVhdFile = _fileSystem.Path.Combine(package.ChildVhdDir,
						package.ParentVhdFile.Substring(package.ParentVhdFile.Replace("/", "\\").LastIndexOf("\\", StringComparison.Ordinal) + 1));

					package.PackageXmlFile = localPackageXmlFile;
					package.PackageIcoFile = localPackageIcoFile;

					if (!File.Exists(package.PackageXmlFile)) {
						_logManager.WriteWarning("Could not locate a valid local PackageXml file [cache mode] (" + package.PackageXmlFile + ")");
						continue;
					}

					if (package.PackageXml == null)
						package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);

					// Cache-mode shadows are requested directly as cifs with blank credential
					// fields, passing the package's modification date. They do not go through
					// CreateShadowForDisk.
					if (createShadow) {
						_logManager.WriteDebug("Creating shadow for Cache Mode vhd : " + package.ParentVhdFile);
						_brisatecContainerService.CreateShadowVhd("", "", "", "", remoteVhdPath, "cifs", package.ParentVhdFile, _sessionId,
							package.PackageXml.DateModified);
					}
				}
			}
		}

		/// <summary>
		/// Copies a remote file to a local path, overwriting any existing copy. If the primary path
		/// is missing or its Exists call throws, the secondary paths are tried in order and the
		/// first one found is downloaded. If nothing is found, the method returns without an error,
		/// and callers check the local file themselves.
		/// </summary>
		[Log(Args = true)]
		protected virtual void DownloadRemoteFile(string localFilePath, string filePathFromPackage, bool checkSecondaryLocation = true)
		{
			var remoteFileExists = false;
			try {
				remoteFileExists = _fileSystem.File.Exists(filePathFromPackage);
			}
			catch {
				_logManager.WriteDebug("Calling Exists for " + filePathFromPackage + " failed: check credentials.");
			}

			_logManager.WriteDebug(string.Format("remoteFileExists : {0}", remoteFileExists));
			if (remoteFileExists) {
				_logManager.WriteDebug("File exists remotely: downloading now");
				_fileSystem.File.Download(filePathFromPackage, localFilePath, true);
				return;
			}

			// Cache-mode callers pass false, so only the primary path is tried for them.
			if (checkSecondaryLocation) {
				_logManager.WriteDebug("Target file " + filePathFromPackage + " not found.  Attempting secondary paths");
				var secondaryPaths = _secondaryPath.Get(filePathFromPackage);
				if (secondaryPaths != null && secondaryPaths.Count > 0) {
					foreach (var sPath in secondaryPaths) {
						_logManager.WriteDebug("Attempting to find target file at secondary path " + sPath);
						var exists = false;

						try {
							exists = _fileSystem.File.Exists(sPath);
						}
						catch {
							_logManager.WriteDebug("Calling Exists for " + sPath + " failed: check credentials.");
						}

						if (exists) {
							_logManager.WriteDebug("Target file found at secondary path " + sPath);
							_fileSystem.File.Download(sPath, localFilePath, true);
							break;
						}
					}
				}
				else {
					_logManager.WriteDebug("There are no secondary paths available to search.");
				}

				_logManager.WriteDebug("Finished looking for target file " + filePathFromPackage + " using secondary paths");
			}
			else {
				_logManager.WriteDebug("Target file " + filePathFromPackage + " not found.");
			}
		}

		/// <summary>
		/// Asks the container service for a shadow that serves the remote VHD at
		/// package.ParentVhdFile, unless a shadow with the same local path and parsed remote key
		/// already exists. With secondary paths configured, it builds a composite shadow whose
		/// backings are ordered so that an available source comes first.
		/// </summary>
		[Log]
		protected virtual void CreateShadowForDisk(string remoteVhdPath, Package package)
		{
			string parsedKey;

			//if the shadowed vhd already exists, then will not create a shadow vhd
			var foundShadow = false;
			// The remote key is parsed only when shadows already exist, because it is needed only
			// for the comparison.
			var vhds = _brisatecContainerService.GetShadowedVhds();
			if (vhds.Count > 0) {
				string unused;
				_fileSystem.Path.Parse(remoteVhdPath, out unused, out unused, out parsedKey);
				if (vhds.Any(diskShadow => diskShadow.LocalPath == package.ParentVhdFile &&

				                           diskShadow.RemotePath == parsedKey)) {
					foundShadow = true;
				}
			}

			if (foundShadow) {
				_logManager.WriteDebug("Found existing shadow for " + package.ParentVhdFile + "; Will not create a new shadow.");
				return;
			}

			//Get list of all secondary paths
			List<string> allSecondaryPaths = _secondaryPath.Get(remoteVhdPath);
			DiskShadow diskShadow;

			// Only the composite record carries the local path; secondary backings are built with
			// an empty local path.
			if (allSecondaryPaths != null && allSecondaryPaths.Count > 0) {
				//There are secondary paths configured
				//add the disk shadow data to the list of backing paths,
				//and reorder the backings in order of availability
				//this could change the local path, which needs to be updated for the package
				_logManager.WriteDebug("Creating a list of secondary path information...");
				diskShadow = new DiskShadow();
				diskShadow.Kind = "Composite"; //Must be composite for secondary paths

				diskShadow.LocalPath = package.ParentVhdFile;

				var primaryAvailable = false;

				DiskShadow primaryDiskShadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile,
					package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud
				);

				var fileExists = false;
				try {
					fileExists = _fileSystem.File.Exists(remoteVhdPath);
				}
				catch {
					_logManager.WriteDebug("Calling Exists for " + remoteVhdPath + " failed: check credentials.");
				}

				if (fileExists) {
					_logManager.WriteDebug("Primary Backing exists at " + remoteVhdPath);
					diskShadow.BackingList.Add(primaryDiskShadow);
					primaryAvailable = true;
				}

				// Example: primary missing, secondaries A and B present, C missing. The order
				// becomes [A, B, primary], and C is left out. With the primary present it would be
				// [primary, A, B].
				var hasBacking = primaryAvailable;
				foreach (var sPath in allSecondaryPaths) {
					DiskShadow tempDisk = CreateDiskShadowData(sPath, String.Empty,
						package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);

					_logManager.WriteDebug("Secondary path -" + sPath + " for " + package.ParentVhdFile + " getting added...");
					if (tempDisk != null) {
						_logManager.WriteDebug("Shadow data successfully created for " + tempDisk.RemotePath);
						var fileExists2 = false;
						try {
							fileExists2 = _fileSystem.File.Exists(sPath);
						}
						catch {
							_logManager.WriteDebug("Calling Exists for " + sPath + " failed: check credentials.");
						}

						if (fileExists2) {
							if (!hasBacking) {
								_logManager.WriteDebug("Adding Secondary backing (" + sPath + ") as first choice due to missing primary backing");
								hasBacking = true;
								diskShadow.BackingList.Insert(0, tempDisk);
							}
							else {
								diskShadow.BackingList.Add(tempDisk);
							}
						}
					}
				}

				// The primary is still listed last even when it could not be reached, so it
				// remains a fallback.
				if (!primaryAvailable) {
					diskShadow.BackingList.Add(primaryDiskShadow);
				}
			}
			else {
				// Without secondary paths, a single backing record is sent as is.
				diskShadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFile,
					package.PackageXml.DateModified, package.PackageType == PackageType.LwCloud);
			}

			//create the shadowed vhd
			_brisatecContainerService.CreateShadowVhd(diskShadow, _sessionId);
		}

		/// <summary>
		/// Builds one backing record. It fills the parsed remote key, the region, the local path
		/// and the last-modified time, then sets the kind and credentials by the scheme of the
		/// path.
		/// </summary>
		private DiskShadow CreateDiskShadowData(string pathToShadow, string localPath, DateTime lastModified, bool isLwCloud = false)
		{
			string bucket;
			string tempParsedKey;
			// The second output is used as the bucket or container, and the third as the remote
			// key.
			_fileSystem.Path.Parse(pathToShadow, out tempParsedKey, out bucket, out var parsedKey);

			var region = _fileSystem.Directory.GetRegion(pathToShadow);
			// Example: a DateModified of local 10:00 at UTC+2 is stored as the ticks of 08:00 UTC.
			var diskShadow = new DiskShadow {
				Region = region,
				RemotePath = parsedKey,
				LocalPath = localPath,
				LastModifiedTicks = lastModified.ToUniversalTime().Ticks
			};

			if (_fileSystem.Path.IsS3(pathToShadow)) {
				// LwCloud packages use the application's built-in S3 keys, while other S3 paths
				// use the configured S3 credential.
				if (isLwCloud) {
					diskShadow.AwsAccessKey = AppCredentials.AccessKey;
					diskShadow.AwsSecretKey = AppCredentials.SecretKey;
				}
				else {
					diskShadow.AwsAccessKey = _s3Credential.AccessKey;
					diskShadow.AwsSecretKey = _s3Credential.SecretKey;
				}

				diskShadow.Kind = "s3";
				diskShadow.BucketName = bucket;
			}
			else if (_fileSystem.Path.IsAzure(pathToShadow)) {
				// Azure credentials are sent as a storage connection string assembled from the
				// configured account name and key.
				diskShadow.AzureCredential = "DefaultEndpointsProtocol=https;AccountName=" + _azureCredential.AccountName + ";AccountKey=" + _azureCredential.AccountKey;
				diskShadow.Kind = "azureBlob";
				diskShadow.AzureBlobContainerName = bucket;
			}
			else if (_fileSystem.Path.IsGoogle(pathToShadow)) {
				// The Google credential JSON is sent base64-encoded from its UTF-8 bytes.
				var original = _googleCredential.CredentialsJson;
				var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(original));

				diskShadow.GoogleCredentialJson = encoded;
				diskShadow.Kind = "googlecloud";
				diskShadow.BucketName = bucket;
			}
			else if (!_fileSystem.Path.IsCloud(pathToShadow)) {
				diskShadow.Kind = "cifs";
			}

			return diskShadow;
		}

		/// <summary>
		/// Sets UseJitCalcuated for each package. It is true only if JIT was requested, the local
		/// package xml exists, the child mount directory is absent or empty (logon only), and the
		/// xml lists at least one link. Any exception sets false and records the reason. It also
		/// loads PackageXml, whose Links the JIT replay and reverse calls need.
		/// </summary>
		[Log]
		protected virtual void CalcuatePackagesUseJit(List<Package> packages, bool logon)
		{
			foreach (var package in packages) {
				try {
					if (!package.UseJitRaw) {
						package.UseJitDebugMessage = "UseJit == false, will not use jit";
						package.UseJitCalcuated = false;
						continue;
					}

					//not applicable to logoff, as logoff checks against child-mount-dir
					//its just faster, and if already been replayed, no need to replay again
					//but it wont always be empty, because of the auto thing where it creates child-mount-dir +'-logon'
					if (!File.Exists(package.PackageXmlFile)) {
						package.UseJitDebugMessage = ("package.xml does not exist, will not use jit");
						package.UseJitCalcuated = false;
						continue;
					}

					// A non-empty ChildMountDir at logon means content is already there, so the
					// package takes the mount path. Logoff skips this check so it decides the same
					// way whatever the directory holds.
					if (logon && Directory.Exists(package.ChildMountDir)) {
						var isMountEmpty = false;
						try {
							// If the directory cannot be listed, isMountEmpty stays false, which
							// counts as non-empty.
							isMountEmpty = Directory.GetFiles(package.ChildMountDir).Length == 0 &&
							               Directory.GetDirectories(package.ChildMountDir).Length == 0;
						}
						catch {
						}

						if (!isMountEmpty) {
							package.UseJitDebugMessage = ("child mount directory is not empty, will not use jit");
							package.UseJitCalcuated = false;
							continue;
						}
					}

					package.PackageXml = PackageXmlSerializer.Deserialize(package.PackageXmlFile);

					if (package.PackageXml.Links == null || package.PackageXml.Links.Count < 1) {
						package.UseJitDebugMessage = ("package.xml contains no link data, will not use jit");
						package.UseJitCalcuated = false;
						continue;
					}

					package.UseJitCalcuated = true;
				}
				catch (Exception ex) {
					var message = "CalcuatePackagesUseJit Error with " + package.PackageXmlFile + ": " + ex.GetType().Name + " " + ex.Message +
					              ", will not use jit";
					_logManager.WriteWarning(message);
					package.UseJitDebugMessage = message;
					package.UseJitCalcuated = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds the Package records from the DIAs, makes cloud xmls local, and parses each one.
		/// Packages whose xml fails to parse are logged and skipped, so the result can be shorter
		/// than the package list.
		/// </summary>
		[Log]
		protected virtual List<PackageXml> GatherPackageXmls(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
		{
			var packages = GatherPackages(flexAppDias, iniFileNameAndPathHash);
			GetCloudPackageXmls(packages);

			var packageXmls = new List<PackageXml>();
			foreach (var package in packages) {
				try {
					packageXmls.Add(PackageXmlSerializer.Deserialize(package.PackageXmlFile));
				}
				catch (Exception ex) {
					_logManager.WriteWarning("GatherPackageXmls Error with " + package.PackageXmlFile + ": " + ex.GetType().Name + " " + ex.Message +
					                         ", will not gather xml");
				}
			}

			return packageXmls;
		}

		/// <summary>
		/// JIT packages go through the container service's JitPlayback with retries. If every
		/// attempt fails, the package is switched to mount mode, mounted and replayed from its
		/// ChildMountDir. Non-JIT packages replay the already mounted ChildMountDir.
		/// </summary>
		[Log]
		protected virtual void ReplayPackage(Package package)
		{
			if (package.UseJitCalcuated) {
				//look for image and clipfile, these should both exist in same directory (should use package info)
				//launch jitplayback

				var sessionid = _sessionId;

				// Without a session lock, -1 is passed in place of the session id.
				if (!GetSessionLock()) sessionid = -1;

				var icoFile = package.PackageIcoFile;
				var packageIcoExists = false;
				try {
					packageIcoExists = _fileSystem.File.Exists(package.PackageIcoFile);
				}
				catch {
					_logManager.WriteDebug("Calling Exists for " + package.PackageIcoFile + " failed: check credentials.");
				}

				// With the photon agent installed, an ico that is not already the local copy is
				// copied into the child directory, and that copy is what JitPlayback receives.
				if (_isPhotonAgentServiceInstalled && packageIcoExists) {
					//photonagent detected, copy ico file down local, sometimes it has errors reading server
					_logManager.WriteDebug("photonagent detected, determining whether or not to copy ico file local");

					_logManager.WriteDebug("package.PackageIcoFile      : " + package.PackageIcoFile);
					_logManager.WriteDebug("package.LocalPackageIcoFile : " + package.LocalPackageIcoFile);
					if (package.PackageIcoFile != null && package.PackageIcoFile.Equals(package.LocalPackageIcoFile, StringComparison.OrdinalIgnoreCase))
						_logManager.WriteDebug("photonagent detected, but ico file is already local, no need to copy");
					else {
						_logManager.WriteDebug("photonagent detected, copying ico file local");
						_fileSystem.File.Copy(package.PackageIcoFile, package.LocalPackageIcoFile, true);
						icoFile = package.LocalPackageIcoFile;
					}
				}

				// When the ico cannot be found, the path of the running executable is passed as
				// the icon.
				if (!packageIcoExists) {
					var defaultIcoFile = Process.GetCurrentProcess().MainModule.FileName;
					_logManager.WriteWarning("could not find package ico file, passing default as " + defaultIcoFile);
					icoFile = defaultIcoFile;
				}

				try {
					const int maxTries = 10;
					// Up to ten attempts, each followed by a delay between 4001 and 5999 ms. The
					// delay is drawn once per call, so every gap in one replay has the same
					// length.
					var sleepBetweenTriesInMs = 4000 + new Random().Next(1, 2000);

					Retry.Action(_logManager, maxTries, sleepBetweenTriesInMs, true, () => {
						_brisatecContainerService.JitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir,
							package.ChildVhdFile, icoFile, sessionid);
					});
				}
				catch {
					// UseJitCalcuated is cleared first so that MountChildVhd does not skip the
					// mount. Later logoff steps then also treat the package as mounted.
					_logManager.WriteWarning("jitplayback threw an error, will attempt regular playback");
					package.UseJitCalcuated = false;
					MountChildVhd(package);
					ReplayDirectory(package.ChildMountDir);
				}
			}
			else {
				ReplayDirectory(package.ChildMountDir);
			}
		}

		/// <summary>
		/// JIT packages are reversed through the container service first; a WebException there is
		/// only logged. The directory reverse then runs for every package, and ReverseDirectory
		/// skips directories that do not exist.
		/// </summary>
		[Log]
		protected virtual void ReversePackage(Package package)
		{
			if (package.UseJitCalcuated) {
				try {
					_brisatecContainerService.ReverseJitPlayback(package.PackageXml.Links, package.PackageXmlFile, package.ChildMountDir,
						package.ChildVhdFile, package.PackageIcoFile);
				}
				catch (WebException webEx) {
					_logManager.WriteDebug("ReverseJitPlayback exception " + webEx.GetType().Name + " " + webEx.Message);
				}
			}

			ReverseDirectory(package.ChildMountDir);
		}

		/// <summary>
		/// Replays each distinct bulk directory as a whole, then waits the replay waitafter time if
		/// it is positive.
		/// </summary>
		[Log]
		protected virtual void ReplayPackagesInBulkFromRoot(List<Package> packages)
		{
			var bulkMountDirs = packages.Select(x => x.BulkMountDir).Distinct().ToList();

			ForEach(_diaReplayBatchSize, _diaReplayBatchWait, bulkMountDirs, ReplayDirectory);
			if (_diaReplayWaitAfter > 0) {
				Thread.Sleep(_diaReplayWaitAfter);
			}
		}

		/// <summary>
		/// Replays every visible subfolder of each distinct bulk directory as its own unit.
		/// </summary>
		[Log]
		protected virtual void ReplayPackagesInBulkFromSubDir(List<Package> packages)
		{
			var bulkMountDirs = packages.Select(x => x.BulkMountDir)
				.Distinct().ToList()
				.SelectMany(GetMountDirs).ToList();

			ForEach(_diaReplayBatchSize, _diaReplayBatchWait, bulkMountDirs, ReplayDirectory);

			if (_diaReplayWaitAfter > 0) {
				Thread.Sleep(_diaReplayWaitAfter);
			}
		}

		/// <summary>
		/// Reverses the same subfolder set that ReplayPackagesInBulkFromSubDir replays, using the
		/// reverse batch tuning. A missing bulk directory contributes nothing.
		/// </summary>
		[Log]
		protected virtual void ReversePackagesInBulk(List<Package> packages)
		{
			var bulkMountDirs = packages.Select(x => x.BulkMountDir)
				.Distinct().ToList()
				.SelectMany(GetMountDirs).ToList();

			ForEach(_diaReverseBatchSize, _diaReverseBatchWait, bulkMountDirs, ReverseDirectory);

			if (_diaReverseWaitAfter > 0) {
				Thread.Sleep(_diaReverseWaitAfter);
			}
		}

		/// <summary>
		/// Returns quietly for a missing directory. The player is started asynchronously, so the
		/// replay may still be running when this returns.
		/// </summary>
		[Log(Args = true)]
		protected virtual void ReplayDirectory(string dir)
		{
			if (!Directory.Exists(dir)) {
				_logManager.WriteDebug("dir does not exist, will not replay");
				return;
			}

			_playerExeCommand.ReplayAsync(dir, GetSessionLock());
		}

		/// <summary>
		/// A reverse failure is logged as a warning and not thrown, so batch loops keep going.
		/// </summary>
		[Log(Args = true)]
		protected virtual void ReverseDirectory(string dir)
		{
			if (!Directory.Exists(dir)) {
				_logManager.WriteDebug("dir does not exist, will not reverse");
				return;
			}

			TryWarn(() => _playerExeCommand.Reverse(dir));
		}

		/// <summary>
		/// Restarts services only on a real logoff on a single-user machine, and only when a
		/// machine registry value does not select the container-service mode. Without the client
		/// service only the container service is restarted. When the user is the client service
		/// account nothing is restarted. Otherwise both services are restarted.
		/// </summary>
		[Log]
		protected virtual void HardReverse(bool realLogoff)
		{
			_logManager.WriteDebug("realLogoff                 : " + realLogoff);
			_logManager.WriteDebug("_isMultiUserEnv            : " + _isMultiUserEnv);
			_logManager.WriteDebug("_isClientServiceInstalled  : " + _isClientServiceInstalled);
			_logManager.WriteDebug("_isUserSameAsClientService : " + _isUserSameAsClientService);

			//if not really logoff, do not restart client service or container service
			//this happens during daily dedicated pool login logoff
			if (!realLogoff) {
				_logManager.WriteDebug("realLogoff == false, skipping dia hard reset");
				return;
			}

			//if multiuserenv, do not restart,
			//as this can cause an outage for other sessions
			if (_isMultiUserEnv) {
				_logManager.WriteDebug("_isMultiUserEnv == true, skipping dia hard reset");
				return;
			}

			//check regkey, this is an undocumented way to use container service instead of client service
			//its needed b/c we do not want to restart the container service because it could kill the other users
			var usingContainerService = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\Software\\Renvetor Labs\\ProfileUnity", "Pdusecontainerservice");
			_logManager.WriteDebug("pdusecontainerservice      : " + usingContainerService);
			if (usingContainerService == "1") {
				_logManager.WriteDebug("pdusecontainerservice == 1, skipping dia hard reset");
				return;
			}

			//if client service is not installed
			//restart container service, this is when dia run in applocker mode
			if (!_isClientServiceInstalled) {
				_logManager.WriteDebug("_isClientServiceInstalled == false, restarting container service");
				_prouNetCmdService.RestartContainerService();
				return;
			}

			//if user same as client service, skip, and let the client service do the reset
			//this is when dia run in pcm mode
			if (_isUserSameAsClientService) {
				_logManager.WriteDebug("_isUserSameAsClientService == true, skipping");
				return;
			}

			//else we restart client service, which should restart the container service
			//this is when dia run in admin mode
			_logManager.WriteDebug("_isUserSameAsClientService == false, restarting prou client service and container service");
			_prouNetCmdService.RestartClientAndContainerServices();
		}

		/// <summary>
		/// Lists the immediate subfolders of a bulk directory, skipping hidden ones and names
		/// containing five exclamation marks. A missing directory gives an empty list.
		/// </summary>
		[Log] //don't include param names here, throws colllection modified error for some reason
		protected virtual List<string> GetMountDirs(string bulkMountDir)
		{
			var list = new List<string>();
			if (!Directory.Exists(bulkMountDir)) {
				return list;
			}

			foreach (var directory in Directory.GetDirectories(bulkMountDir)) {
				if ((new DirectoryInfo(directory).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
					_logManager.WriteDebug("skipping folder, folder is hidden.  folder = " + directory);
					continue;
				}

				if (directory.Contains("!!!!!")) {
					_logManager.WriteDebug("skipping folder, folder contains !!!!!.  folder = " + directory);
					continue; //// "[Console] Microsoft Visual C# 2015 Redistributable (x64) - 14.0.24216 !!!!!" problem child 
				}

				// A folder whose path contains this fixed marker text is replaced by its parent,
				// which for a direct child is the bulk directory itself.
				if (directory.Contains("2015-03-04UTC14-53-50-797-appdir-1")) {
					list.Add(Directory.GetParent(directory).FullName);
				}
				else {
					list.Add(directory);
				}
			}

			//use distinct b/c multiple files all use same package, all get added to list which tries reverses/jitreverses them each, added Distinct for this to keep them from getting added twice
			list = list.Distinct().ToList();

			return list;
		}

		/// <summary>
		/// True only on a multi-user host when the current user is not the client service account;
		/// a single-user machine always gets false.
		/// </summary>
		private bool GetSessionLock()
		{
			//doesnt make sense when running under GPO, either system, or domain user (both should lock)
			//default should really be true, not sure why it was previously doing false default and throwing in special cases
			var useSessionLock = _isMultiUserEnv;
			if (_isUserSameAsClientService) useSessionLock = false;
			return useSessionLock;
		}

		/// <summary>
		/// Mounts the child VHD into its own ChildMountDir, creating the directory first. An
		/// existing ChildMountDir counts as already mounted, and JIT packages are never mounted
		/// here.
		/// </summary>
		[Log]
		protected virtual void MountChildVhd(Package package)
		{
			if (Directory.Exists(package.ChildMountDir)) {
				_logManager.WriteDebug("child mount dir already exists, will not mount");
				return;
			}

			if (package.UseJitCalcuated) {
				_logManager.WriteDebug("package is jit, no need to mount");
				return;
			}

			if (!Directory.Exists(package.ChildMountDir)) {
				Directory.CreateDirectory(package.ChildMountDir);
			}

			// The mount is retried with MaxTries and SleepBetweenTriesInMs, and the unmount of the
			// same child VHD is handed to Retry.Action as its second callback.
			Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () => _vhdExeCommand.Mount(package.ChildVhdFile, package.ChildMountDir),
				() => _vhdExeCommand.Unmount(package.ChildVhdFile));
		}

		/// <summary>
		/// Does nothing when the child VHD file is gone. Otherwise it unmounts by file, which also
		/// covers VHDs mounted into a bulk directory, then removes ChildMountDir without throwing.
		/// </summary>
		[Log]
		protected virtual void UnmountChildVhd(Package package)
		{
			if (!File.Exists(package.ChildVhdFile)) {
				_logManager.WriteDebug("child vhd file does not exist, will not unmount");
				return;
			}

			_vhdExeCommand.Unmount(package.ChildVhdFile);
			TryDelete(package.ChildMountDir, false);
		}

		/// <summary>
		/// Groups packages by bulk directory, clears and recreates each directory, then mounts the
		/// child VHDs in groups of the mount bulk size with one Mount call per group. Returns only
		/// the packages in groups whose mount succeeded.
		/// </summary>
		[Log]
		protected virtual List<Package> MountChildVhdsInBulk(List<Package> packages)
		{
			var successfulPackages = new List<Package>();
			var bulkDictionary = packages.GroupBy(x => x.BulkMountDir).ToDictionary(x => x.Key, x => x.ToList());
			foreach (var kvp in bulkDictionary) {
				var bulkMountDir = kvp.Key;
				var bulkPackages = kvp.Value;

				// The recursive delete clears anything mounted or left in the bulk directory by an
				// earlier run before new VHDs go in.
				if (Directory.Exists(bulkMountDir)) {
					Directory.Delete(bulkMountDir, true);
				}

				Directory.CreateDirectory(bulkMountDir);

				// Example: 23 packages under one bulk directory with a bulk size of 10 give three
				// Mount calls of 10, 10 and 3 VHDs.
				foreach (var batch in Batch(bulkPackages, _diaMountInBulk)) {
					try {
						Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () => {
							_vhdExeCommand.Mount(batch.Select(x => x.ChildVhdFile).ToList(), bulkMountDir);
						}, () => {
							foreach (var package in batch) _vhdExeCommand.Unmount(package.ChildVhdFile);
						});
					}
					catch (Exception ex) {
						_logManager.WriteWarning("MountChildVhdsInBulk " + bulkMountDir + " " + ex.GetType().Name + " " + ex.Message);
						continue;
					}
					// A batch counts as successful only when Retry.Action returns; a failed batch
					// is left out and the loop moves on to later batches.
					successfulPackages.AddRange(batch);
				}
			}

			if (_diaMountWaitAfter > 0) {
				Thread.Sleep(_diaMountWaitAfter);
			}

			return successfulPackages;
		}

		/// <summary>
		/// Mounts packages one by one under the mount batch tuning. It returns those that mounted,
		/// in completion order when run in parallel, then waits the mount waitafter time.
		/// </summary>
		[Log]
		protected virtual List<Package> MountChildVhds(List<Package> packages)
		{
			var successfulPackages = new List<Package>();
			// ForEach may run this body in parallel, so adds to the result list are locked.
			ForEach(_diaMountBatchSize, _diaMountBatchWait, packages, package => {
				try {
					MountChildVhd(package);
				}
				catch (Exception ex) {
					_logManager.WriteWarning("MountChildVhds " + package.ParentVhdFile + " " + ex.GetType().Name + " " + ex.Message);
					return;
				}

				lock (successfulPackages) successfulPackages.Add(package);
			});

			if (_diaMountWaitAfter > 0) {
				Thread.Sleep(_diaMountWaitAfter);
			}

			return successfulPackages;
		}

		/// <summary>
		/// Removes each distinct bulk directory without throwing if it cannot be deleted.
		/// </summary>
		[Log]
		protected virtual void DeleteBulkMountDirs(List<Package> packages)
		{
			foreach (var bulkMountDir in packages.Select(x => x.BulkMountDir).Distinct().ToList()) {
				if (Directory.Exists(bulkMountDir)) {
					TryDelete(bulkMountDir, false);
				}
			}
		}

		/// <summary>
		/// Creates the child VHD from the parent, unless the child file already exists.
		/// </summary>
		[Log]
		protected virtual void CreateChildVhd(Package package)
		{
			if (File.Exists(package.ChildVhdFile)) {
				_logManager.WriteDebug("child vhd file already exists, will not create");
				return;
			}

			if (!Directory.Exists(package.ChildVhdDir)) {
				Directory.CreateDirectory(package.ChildVhdDir);
			}

			Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, true, () => _vhdExeCommand.CreateChild(package.ParentVhdFile, package.ChildVhdFile));

			// The file check turns a silent creation failure into an exception, which drops the
			// package in CreateChildVhds and is logged by LogonPackage.
			if (!File.Exists(package.ChildVhdFile)) {
				throw new FileNotFoundException("CreateChildVhd " + package.ChildVhdFile);
			}
		}

		/// <summary>
		/// Removes the whole child directory, which also holds the child VHD, the token files and
		/// the downloaded xml and ico copies.
		/// </summary>
		[Log]
		protected virtual void DeleteChildVhd(Package package)
		{
			if (!Directory.Exists(package.ChildVhdDir)) {
				_logManager.WriteDebug("child vhd dir does not exist, will not delete");
				return;
			}

			TryDelete(package.ChildVhdDir, false);
		}

		/// <summary>
		/// Creates child VHDs under the create-child batch tuning. It keeps only the packages that
		/// did not throw, using a lock because ForEach may run the body in parallel.
		/// </summary>
		[Log]
		protected virtual List<Package> CreateChildVhds(List<Package> packages)
		{
			var successfulPackages = new List<Package>();
			ForEach(_diaCreateChildBatchSize, _diaCreateChildBatchWait, packages, package => {
				try {
					CreateChildVhd(package);
				}
				catch (Exception ex) {
					_logManager.WriteWarning("CreateChildVhds " + package.ParentVhdFile + " " + ex.GetType().Name + " " + ex.Message);
					return;
				}

				lock (successfulPackages) successfulPackages.Add(package);
			});

			if (_diaCreateChildWaitAfter > 0) {
				Thread.Sleep(_diaCreateChildWaitAfter);
			}

			return successfulPackages;
		}

		/// <summary>
		/// The number of *.token files in the child directory is the number of users still holding
		/// the package; a missing directory counts as 0.
		/// </summary>
		[Log]
		protected virtual int CountUserTokens(Package package)
		{
			if (!Directory.Exists(package.ChildVhdDir)) {
				_logManager.WriteDebug("child vhd dir does not exist, so usage is 0");
				return 0;
			}
			return Directory.GetFiles(package.ChildVhdDir, "*.token").Length;
		}

		/// <summary>
		/// Only the token file's presence matters, so it is recreated empty.
		/// </summary>
		[Log]
		protected virtual void WriteUserToken(Package package)
		{
			if (File.Exists(package.UserTokenFile))
				File.Delete(package.UserTokenFile);

			File.WriteAllText(package.UserTokenFile, "");
		}

		[Log]
		protected virtual void DeleteUserToken(Package package)
		{
			if (!File.Exists(package.UserTokenFile)) {
				_logManager.WriteDebug("user token file does not exist, will not delete");
				return;
			}

			File.Delete(package.UserTokenFile);
		}

		/// <summary>
		/// The mutex name is global and built from the parent-path hash, so every session on the
		/// host serializes on the same package. A timeout after 900000 ms (15 minutes) is logged
		/// and not rethrown, so the caller carries on.
		/// </summary>
		[Log]
		protected virtual void LockPackage(Package package, Action action)
		{
			var name = "Global\\flexappdia-" + package.ParentVhdFileNameMd5;
			const int timeOut = 900000; //(15 min), no way this thing should wait more than 15 min

			try {
				MutexUtil.MutexLock(name, timeOut, _logManager, action);
			}
			catch (TimeoutException timeoutException) {
				_logManager.WriteError(timeoutException);
			}
		}

		/// <summary>
		/// Copies the ini to a GUID-named file under the temp ProfileUnity folder when the remote
		/// ini exists. It then starts the client executable for this module in logon mode with
		/// AsyncModule set, so the new process takes the working branch of Logon.
		/// </summary>
		[Log(Level = MessageLevel.Info)]
		protected virtual void LaunchModuleInSeparateAsyncProcess()
		{
			var directory = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");
			if (!Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}

			var localFile = Path.Combine(directory, Guid.NewGuid() + ".ini");

			var remoteFileExists = false;
			try {
				remoteFileExists = _fileSystem.File.Exists(_settingsManager.Ini);
			}
			catch {
				_logManager.WriteDebug("Calling Exists for " + _settingsManager.Ini + " failed: check credentials.");
			}

			if (remoteFileExists)
				_fileSystem.File.Download(_settingsManager.Ini, localFile);

			//start new process , flexappdia
			var exe = _appPaths.ProfileUnityNetClientExe;
			// FilterResults is passed through so the child process works from the same filter
			// outcome.
			var args = "/LogPerModule False " +
			           "/Mode Logon " +
			           "/Module FlexAppDIA " +
			           "/AsyncModule True " +
			           "/FilterResults " + _settingsManager.FilterResults + " " +
			           "/Ini \"" + localFile + "\"";

			_logManager.WriteDebug("exe  : " + exe);
			_logManager.WriteDebug("args : " + args);

			_commandLineManager.RunAsync(exe, args);
		}

		/// <summary>
		/// Hides the directory if it is not hidden yet. It then adds an Allow FullControl rule for
		/// BUILTIN\Users that is inherited by subfolders and files but, through InheritOnly, does
		/// not apply to the directory itself.
		/// </summary>
		[Log(Args = true)]
		protected virtual void HideAndSetDirectoryPermissions(string directory)
		{
			//check if directory exists
			if (!Directory.Exists(directory)) {
				_logManager.WriteDebug("dir does not exist, will not process");
				return;
			}
			//create directory info object
			var directoryInfo = new DirectoryInfo(directory);
			//check if directory is already hidden
			if ((directoryInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) {
				_logManager.WriteDebug("hiding directory");
				//set directory attribute to hidden
				directoryInfo.Attributes |= FileAttributes.Hidden;
			}
			//set permissions for built-in users
			_logManager.WriteDebug("setting directory permissions");
			var directorySecurity = directoryInfo.GetAccessControl();
			var securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
			directorySecurity.AddAccessRule(new FileSystemAccessRule(
				securityIdentifier,
				FileSystemRights.FullControl,
				InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
				PropagationFlags.InheritOnly,
				AccessControlType.Allow
			)
			);
			directoryInfo.SetAccessControl(directorySecurity);
		}

		/// <summary>
		/// Deletes a directory tree with retries, re-checking existence on every attempt. If the
		/// directory survives all attempts, a warning is logged, and the method throws only when
		/// throwError is true; every caller in this class passes false.
		/// </summary>
		[Log(Args = true)]
		protected virtual void TryDelete(string directory, bool throwError)
		{
			if (!Directory.Exists(directory)) {
				_logManager.WriteDebug("dir does not exist, will not process");
				return;
			}

			Retry.Action(_logManager, MaxTries, SleepBetweenTriesInMs, false, () => {
				if (Directory.Exists(directory)) {
					Directory.Delete(directory, true);
				}
			});
			if (Directory.Exists(directory)) {
				_logManager.WriteWarning("unable to delete dir max tries exceeded");
				if (throwError)
					throw new Exception("unable to delete directory " + directory);
			}
		}

		/// <summary>
		/// Runs the action and discards any exception without logging.
		/// </summary>
		private void TryEat(Action action)
		{
			try {
				action();
			}
			catch {
				//eat it
			}
		}

		/// <summary>
		/// Runs the action and logs any exception's type and message as a warning instead of
		/// throwing.
		/// </summary>
		private void TryWarn(Action action)
		{
			try {
				action();
			}
			catch (Exception ex) {
				_logManager.WriteWarning(ex.GetType().Name + " " + ex.Message);
			}
		}

		/// <summary>
		/// Rewrites the Validate setting in the JitCut .NET config file. A missing element makes
		/// First() throw before Save, so the file is left unchanged and the problem is only logged.
		/// </summary>
		[Log(Args = true)]
		protected virtual void SetJitCutConfig(string file, bool validate)
		{
			if (!File.Exists(file)) {
				_logManager.WriteDebug("file does not exist, will not process");
				return;
			}

			try {
				var xdoc = XDocument.Load(file);
				// Path walked: configuration, applicationSettings, JitCut.Properties.Settings,
				// then the setting whose name attribute is Validate, then its value element.
				var xelement = xdoc.Descendants("configuration").First().Descendants("applicationSettings").First()
					.Descendants("JitCut.Properties.Settings").First().Descendants("setting").First(x => {
						var s = x.Attribute("name");
						return s != null && s.Value == "Validate";
					}).Descendants("value").First();
				// bool.ToString writes "True" or "False".
				if (xelement != null) xelement.Value = validate.ToString();
				xdoc.Save(file);
			}
			catch (Exception ex) {
				_logManager.WriteWarning("a problem occured setting the jitcutconfig file=" + file);
				_logManager.WriteWarning(ex);
			}
		}

		/// <summary>
		/// Splits items into consecutive lists of the given size by integer division of the index.
		/// Example: five items with size 2 give [0,1], [2,3], [4]. The size must be positive; the
		/// callers here only pass sizes above zero.
		/// </summary>
		private static List<List<T>> Batch<T>(IEnumerable<T> source, int size)
		{
			return source
				.Select((item, inx) => new {
					item, inx
				})
				.GroupBy(x => x.inx / size)
				.Select(g => g.Select(x => x.item).ToList())
				.ToList();
		}

		/// <summary>
		/// Below zero, items run sequentially on this thread. At zero, all items run at once
		/// through Parallel.ForEach. Above zero, each batch runs in parallel, followed by a sleep
		/// of batchwait ms when that is positive. Example: seven items with size 3 give batches of
		/// 3, 3 and 1, with a sleep after each, the last included.
		/// </summary>
		private void ForEach<TSource>(int batchsize, int batchwait, IEnumerable<TSource> source, Action<TSource> body)
		{
			if (batchsize < 0) {
				foreach (var t in source) {
					body(t);
				}

				return;
			}

			if (batchsize == 0) {
				Parallel.ForEach(source, body);
				return;
			}

			foreach (var batch in Batch(source, batchsize)) {
				Parallel.ForEach(batch, body);

				if (batchwait > 0) {
					Thread.Sleep(batchwait);
				}
			}
		}

		/// <summary>
		/// Parses a case-insensitive semicolon list of bulk=, batchsize=, batchwait= and waitafter=
		/// integers. Unknown or unparsable pieces are ignored, and any value not given stays -9999
		/// for LoadPerformanceTuning to clamp. Example: "Bulk=5;BatchSize=x" gives bulk 5 with
		/// every other value -9999.
		/// </summary>
		private void TranslateTuning(string tuning, out int bulk, out int batchsize, out int batchwait, out int waitafter)
		{
			bulk = -9999;
			batchsize = -9999;
			batchwait = -9999;
			waitafter = -9999;
			try {
				if (string.IsNullOrEmpty(tuning)) return;

				tuning = tuning.ToLowerInvariant();

				var split = tuning.Split(new[] {
					";"
				}, StringSplitOptions.RemoveEmptyEntries);

				if (split.Length == 0) return;

				foreach (var piece in split) {
					// Matching is by prefix after lowercasing, so a later piece with the same key
					// overrides an earlier one.
					if (piece.StartsWith("bulk=")) {
						if (int.TryParse(piece.Replace("bulk=", ""), out var i)) {
							bulk = i;
						}

						continue;
					}

					if (piece.StartsWith("batchsize=")) {
						if (int.TryParse(piece.Replace("batchsize=", ""), out var i)) {
							batchsize = i;
						}

						continue;
					}

					if (piece.StartsWith("batchwait=")) {
						if (int.TryParse(piece.Replace("batchwait=", ""), out var i)) {
							batchwait = i;
						}

						continue;
					}

					if (piece.StartsWith("waitafter=")) {
						if (int.TryParse(piece.Replace("waitafter=", ""), out var i)) {
							waitafter = i;
						}

						continue;
					}
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Working record for one package during a pass. It is built by GatherPackages, and its
		/// paths are rewritten to local ones by GetCloudPackages for cloud and cache-mode packages.
		/// </summary>
		internal class Package
		{
			public bool UseCacheMode { get; set; }
			/// <summary>
			/// Starts as the share or cloud path. For cloud and cache-mode packages it becomes the
			/// local shadow path in ChildVhdDir, which the VHD tools and DeleteShadowVhd then use.
			/// </summary>
			public string ParentVhdFile { get; set; }
			public string ParentVhdFileNameMd5 { get; set; }
			public string PackageXmlFile { get; set; }
			public string PackageIcoFile { get; set; }
			public string ChildMountDir { get; set; }
			/// <summary>
			/// Shared by every package of the same DIA within one ini, so bulk mounts and bulk
			/// reverses work on a whole DIA at a time.
			/// </summary>
			public string BulkMountDir { get; set; }
			public string UserTokenFile { get; set; }
			public string LocalPackageIcoFile { get; set; }
			public string ChildVhdDir { get; set; }
			public string ChildVhdFile { get; set; }
			public bool IsPackageAlreadyInstalled { get; set; }
			/// <summary>
			/// The requested JIT flag from configuration, before CalcuatePackagesUseJit checks
			/// whether JIT can actually be used.
			/// </summary>
			public bool UseJitRaw { get; set; }
			/// <summary>
			/// The outcome of the JIT checks. ReplayPackage sets it back to false when JIT playback
			/// fails.
			/// </summary>
			public bool UseJitCalcuated { get; set; }
			public string UseJitDebugMessage { get; set; }
			public PackageXml PackageXml { get; set; }
			public PackageType PackageType { get; set; }
		}
	}
}
