using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Module.FlexAppOnes;
using BrisaTec.ProfileUnity.Client.Module.MsixModule;
using Microsoft.Win32;
using Path = System.IO.Path;
using Model_ModuleEnum = BrisaTec.ProfileUnity.Client.Model.Module;
using Parallel = BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks.Parallel;
using Task = System.Threading.Tasks.Task;

namespace BrisaTec.ProfileUnity.Client.Module {
	/// <summary>
	/// Installs MSIX packages or attaches app-attach images at logon and removes them at logoff,
	/// one item at a time, each guarded by its filter and by a global mutex keyed on the item's
	/// path.
	/// </summary>
	internal class MsixAppModule : IMsixAppModule {
		#region Constructor

		public MsixAppModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
			IRegistryManager registryManager, ICloudFileSystemReadOnly fileSystem, ISettingsManager settingsManager,
			IMsixUtil msixUtil, IHashManager hashManager, IMsixAppAttach msixAppAttach, IFileCache fileCache) {
			_logManager = logManager;
			_filterModule = filterModule;
			_moduleErrorHandler = moduleErrorHandler;
			_registryManager = registryManager;
			_fileSystem = fileSystem;
			_settingsManager = settingsManager;
			_msixUtil = msixUtil;
			_hashManager = hashManager;
			_msixAppAttach = msixAppAttach;
			_fileCache = fileCache;
		}

		#endregion

		#region Fields

		internal const string DefaultLocalCachePath = "%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\MSIX";

		private bool _isMultiUserEnv;
		private bool _isUserSameAsClientService;
		private bool _isClientServiceInstalled;
		private readonly IFilterModule _filterModule;
		private readonly ILogManager _logManager;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IRegistryManager _registryManager;
		private readonly ICloudFileSystemReadOnly _fileSystem;
		private readonly ISettingsManager _settingsManager;
		private readonly IMsixUtil _msixUtil;
		private readonly IHashManager _hashManager;
		private readonly IMsixAppAttach _msixAppAttach;
		private readonly IFileCache _fileCache;
		private int _sessionId = -1;
		private string _packagesFileNameAndPath = Path.Combine(Path.GetTempPath(), "ProfileUnity\\msixPacks");

		#endregion

		#region Api

		/// <summary>
		/// Returns the caching tasks still running so the caller can wait on them after logon
		/// completes; the list is empty when async is off or no filter matches.
		/// </summary>
		public List<Task> Logon(IList<MsixApp> msixApps) {
			// By default
			List<Task> backgroundDownloadTasks = new List<Task>();

			// Only process when async is enabled
			if( _settingsManager.AsyncModule && ShouldProcessingBePerformed( msixApps ) ) {
				// Processing logon
				backgroundDownloadTasks = ProcessLogon( msixApps );
			}

			// Return the task
			return backgroundDownloadTasks;
		}

		/// <summary>
		/// Unlike logon, logoff does not check AsyncModule, so packages added earlier are still
		/// removed when the setting changes.
		/// </summary>
		public void Logoff(IList<MsixApp> msixApps) {
			// Validate
			if( !ShouldProcessingBePerformed( msixApps ) )
				return;

			// Processing logoff
			ProcessLogoff( msixApps );
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Returns false on an empty list before any filter runs; otherwise true if at least one
		/// item's filter matches.
		/// </summary>
		private bool ShouldProcessingBePerformed(IEnumerable<MsixApp> msixApps) {
			// Validate
			if( !msixApps.Any() )
				return false;

			// Return if we have any filters to process
			return msixApps.Any( x => _filterModule.Process( x.Filter ) );
		}

		#endregion

		#region Non Api

		#region Logon

		[Log]
		protected virtual List<Task> ProcessLogon(IList<MsixApp> msixApps) {
			// Repeats the caller's AsyncModule check because this method is virtual and may be
			// reached by another path.
			if( !_settingsManager.AsyncModule ) {
				_logManager.WriteDebug( "_settingsManager.AsyncModule == false, done" );
				return new List<Task>();
			}

			// Ensure side loading is enabled before starting
			try {
				// Trusted app side loading must be on before any package is added; a missing or
				// "0" value is set to DWORD 1.
				var aResult = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\AppModelUnlock", "AllowAllTrustedApps");
				if( aResult is null || aResult == "0") {
					_registryManager.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\AppModelUnlock", "AllowAllTrustedApps", 1, RegistryValueKind.DWord);
				}
			} catch(Exception ex) {
				// A failure here is only logged, so the items still run and may fail one by one if
				// side loading stays off.
				_logManager.WriteWarning($"enable side loading problem {ex.GetType().Name} {ex.Message}");
			}

			// Filled from parallel workers, so every add goes through a lock on this list.
			List<Task> backgroundDownloadTasks = new List<Task>();
			// Iterate msix apps
			Parallel.ForEach(msixApps, msixApp => {
				// Call the module error handler
				_moduleErrorHandler.Handle( Model_ModuleEnum.MsixApps, () => {
					Logon(msixApp, backgroundDownloadTasks);
				} );
			}, _settingsManager.LayeredAppParallelEvaluation);

			_logManager
				.WriteDebug($"passing on {backgroundDownloadTasks.Count} backgroundDownloadTasks to finish downloading later");

			return backgroundDownloadTasks;
		}


		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void Logon(MsixApp msixApp, List<Task> backgroundDownloadTasks) {
			try {
				// Create a hash of the path; this is a hash so we dont go over the global mutex name limit
				var aHashOfPath = _hashManager.HashString(msixApp.Path ?? "null");
				Task backgroundDownloadTask = null;
				// The "Global\\" mutex serializes every session on this machine working on the
				// same path, so two logons never stage or add one package at once; the wait is
				// limited to 60000 ms.
				MutexUtil.MutexLock("Global\\MsixModule-" + aHashOfPath, timeoutInMs: 60000, _logManager, () => {
					backgroundDownloadTask = LogonInternal(msixApp);
				});
				if( backgroundDownloadTask != null ) {
					lock( backgroundDownloadTasks )
						backgroundDownloadTasks.Add( backgroundDownloadTask );
				}
			} catch(Exception ex) {
				// Failures are logged as warnings and not rethrown, so one item cannot stop the
				// other parallel items.
				_logManager.WriteWarning( $"MsixAppModule.Logon error {ex.GetType().Name} {ex.Message}" );
			}
		}

		// Returns a Task representing the async file cache process, or null if a Task isn't needed
		[Log]
		protected virtual Task LogonInternal(MsixApp msixApp) {
			_logManager.WriteDebug(msixApp);

			// File is only added if its not empty and the filter return true
			if( !_filterModule.Process( msixApp.Filter ) ) {
				_logManager.WriteDebug( "Filter == false, will not process" );
				return null;
			}

			if( string.IsNullOrEmpty( msixApp.Path ) ) {
				_logManager.WriteWarning( "path was not provided, done." );

				return null;
			}

			// Determine and use the local path if cache option is enabled, otherwise stage the web folder.
			var aCachePath = GetCachePath( msixApp );

			Task fileCacheTask;
			// Cache returns null when no local copy is used, and the original path is used in that
			// case.
			var file = _fileCache.Cache( msixApp.Path, aCachePath, false, out fileCacheTask ) ?? msixApp.Path;
			if( !_fileSystem.File.Exists( file ) ) {
				_logManager.WriteWarning( $"file '{file}' does not exist, done." );
				// The cache task is still returned when the file is missing so the caller can wait
				// on a download that may still be running.
				return fileCacheTask;
			}

			Replay( file );

			// Return the task
			return fileCacheTask;
		}

		#endregion

		#region Logoff

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void ProcessLogoff(IList<MsixApp> msixApps) {
			// Iterate msix apps
			foreach( var msixApp in msixApps ) {
				// Call the module error handler
				_moduleErrorHandler.Handle( Model_ModuleEnum.MsixApps, () => {
					Logoff( msixApp );
				} );
			}
		}

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void Logoff(MsixApp msixApp) {
			// Create a hash of the path; this is a hash so we dont go over the global mutex name limit
			var aHashOfPath = _hashManager.HashString( msixApp.Path ?? "null" );
			// Uses the same mutex name as logon so adding and removing one path never overlap
			// between sessions.
			MutexUtil.MutexLock("Global\\MsixModule-" + aHashOfPath, timeoutInMs: 60000, _logManager, () => {
				LogoffInternal( msixApp );
			});
		}
		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void LogoffInternal(MsixApp msixApp) {
			_logManager.WriteDebug(msixApp);

			// File is only added if its not empty and the filter return true

			if( !_filterModule.ProcessTriggerLogoffAware( msixApp.Filter ) ) {
				_logManager.WriteDebug( "Filter == false, will not process" );
				return;
			}


			// Determine and use the local path if cache option is enabled, otherwise stage the network folder.
			var aCachePath = GetCachePath( msixApp );

			Task fileCacheTask;
			// remove: true asks the cache to drop its local copy; the file it returns may still be
			// used for the removal below.
			var file = _fileCache.Cache( msixApp.Path, aCachePath, true, out fileCacheTask ) ?? msixApp.Path;
			if( !_fileSystem.File.Exists( file ) ) {
				_logManager.WriteWarning( $"file '{file}' does not exist, done." );
				return;
			}

			// Attempt to generate a package full name from the file path if at all possible; will be an empty string if file path isn't valid
			string packageName = Path.GetFileNameWithoutExtension(file);

			Reverse( file, packageName );
		}

		#endregion

		#region Replay

		[Log(Args = true)]
		protected virtual void Replay(string file) {
			// App attach images go through the attach path and other files are added as packages;
			// Reverse below must make the same choice for the same file.
			if (_msixAppAttach.IsAppAttach(file)) {
				_msixAppAttach.ProcessLogon(file);
			} else {
				_msixUtil.AddPackage(file);
			}
		}

		#endregion

		#region Reverse

		[Log(Args = true)]
		protected virtual void Reverse(string file, string packageName) {
			if (_msixAppAttach.IsAppAttach(file)) {
				_msixAppAttach.ProcessLogoff(file, packageName);
			} else {
				_msixUtil.RemovePackage(GetPackageFullName(file));
			}
		}

		// A package is removed by its full name, whose publisher id Windows derives; so the user's
		// package with the name and publisher of the file's manifest gives it.
		private string GetPackageFullName(string file) {
			XElement identity;
			using( var zip = ZipFile.OpenRead( file ) )
			using( var stream = zip.GetEntry( "AppxManifest.xml" ).Open() )
				identity = XDocument.Load( stream ).Root.Elements().First( x => x.Name.LocalName == "Identity" );
			return _msixUtil.GetPackagesForUser()?.FirstOrDefault( x => x.Id.Name == (string)identity.Attribute( "Name" ) && x.Id.Publisher == (string)identity.Attribute( "Publisher" ) )?.Id.FullName;
		}

		#endregion

		#region GetCachePath

		[Log]
		protected virtual string GetCachePath(MsixApp msixApp) {
			// App attach images on a local or network path are used where they are and never
			// cached; cloud images still go to the local cache.
			if( _msixAppAttach.IsAppAttach( msixApp.Path ) && !_fileSystem.Path.IsCloud( msixApp.Path ) )
				return null;

			// First determine the mode
			var aIsCloud = _fileSystem.Path.IsCloud( msixApp.Path );

			// Determine if cache is enabled
			// Or we are in Store mode
			// Find source file; If its a cloud file (Store), well treat is as LocalCache

			if( msixApp.Action == MsixAppActionType.LocalCache
				|| _fileSystem.Path.IsCloud( msixApp.Path ) ) {
				// Warn we are treating a cloud file as local cache setting
				if( aIsCloud )
					_logManager.WriteDebug(
						"path is a cloud path, will ignore specified action and treat as 'LocalCache'" );

				// Determine local path
				string aLocalPath;
				// Returns a local cache folder when LocalCache is chosen or when the path is a
				// cloud path, which always forces caching; an override path wins over the default.
				if (!string.IsNullOrEmpty(msixApp.LocalCacheOverridePath)) {
					aLocalPath = msixApp.LocalCacheOverridePath;

				} else {
					aLocalPath = DefaultLocalCachePath;
				}

				// Environment expand the local path
				aLocalPath = Environment.ExpandEnvironmentVariables( aLocalPath );

				// Environment variables are expanded here, so %systemdrive% in the default
				// becomes, for example, "C:\\ProgramData\\...".
				return aLocalPath;
			}

			// Null means no caching, and the source path is used directly.
			return null;
		}

		#endregion



		#endregion
	}
}
