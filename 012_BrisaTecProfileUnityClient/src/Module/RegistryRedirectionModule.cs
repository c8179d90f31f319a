using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Module.Reg;
using Microsoft.Win32;
using Model_ModuleEnum = BrisaTec.ProfileUnity.Client.Model.Module;

namespace BrisaTec.ProfileUnity.Client.Module
{
	// Note: No localization since its all hidden- no MessageBox or UI at all.
	internal class RegistryRedirectionModule : IRegistryRedirectionModule
	{
		#region Constructor

		/// <summary>
		/// Redirects one registry key to another through the container service at logon and undoes
		/// it at logoff, each item guarded by its filter.
		/// </summary>
		public RegistryRedirectionModule(IFilterModule filterModule, ILogManager logManager, IBrisatecContainerService brisatecContainerService, IModuleErrorHandler moduleErrorHandler, IRegistryManager registryManager) {
			_filterModule = filterModule;
			_logManager = logManager;
			_brisatecContainerService = brisatecContainerService;
			_moduleErrorHandler = moduleErrorHandler;
			_registryManager = registryManager;
		}

		#endregion

		#region Fields

		private readonly IFilterModule _filterModule;
		private readonly ILogManager _logManager;
		private readonly IBrisatecContainerService _brisatecContainerService;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IRegistryManager _registryManager;

		#endregion

		#region Api

		public virtual void Logon(IList<RegistryRedirection> registryRedirections) {
			// Validate
			if( !ShouldProcessingBePerformed( registryRedirections ) )
				return;

			// Processing logons
			ProcessLogon( registryRedirections );
		}

		/// <summary>
		/// Logoff uses the same Process filter as logon, not the logoff trigger aware one.
		/// </summary>
		public virtual void Logoff(IList<RegistryRedirection> registryRedirections) {
			// Validate
			if( !ShouldProcessingBePerformed( registryRedirections ) )
				return;
 
			// Processing logoff
			ProcessLogoff( registryRedirections );
		}

		#endregion

		#region Private methods

		private bool ShouldProcessingBePerformed(IList<RegistryRedirection> registryRedirections) {
			// Validate
			if( !registryRedirections.Any() )
				return false;

			// Return if we have any filters to process
			return registryRedirections.Any( x => _filterModule.Process( x.Filter ) );
		}

		#endregion

		#region Non Api

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void ProcessLogon(IList<RegistryRedirection> registryRedirections) {
			// Iterate
			foreach( var registryRedirection in registryRedirections ) {
				// Call the module error handler
				_moduleErrorHandler.Handle( Model_ModuleEnum.RegistryRedirection, () => {
					Logon( registryRedirection );
				} );
			}
		}

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void ProcessLogoff(IList<RegistryRedirection> registryRedirections) {
			// Iterate
			foreach( var registryRedirection in registryRedirections ) {
				// Call the module error handler
				_moduleErrorHandler.Handle( Model_ModuleEnum.RegistryRedirection, () => {
					Logoff( registryRedirection );
				} );
			}
		}

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void Logon(RegistryRedirection registryRedirection) {
			// Validate
			if( !_filterModule.Process( registryRedirection.Filter ) ) {
				_logManager.WriteDebug( "Filter == false, will not process" );
				return;
			}

			// Each item runs inside the module error handler, so an exception from one redirection
			// does not stop the rest.
			Redirect( registryRedirection.SourceHive, registryRedirection.SourceKey, registryRedirection.TargetHive, registryRedirection.TargetKey );
		}

		// Note: This is a hook method.  Please dont do anything fancier than log entry / exit...
		[Log]
		protected virtual void Logoff(RegistryRedirection registryRedirection) {
			// Validate
			if( !_filterModule.Process( registryRedirection.Filter ) ) {
				_logManager.WriteDebug( "Filter == false, will not process" );
				return;
			}

			Unredirect( registryRedirection.SourceHive, registryRedirection.SourceKey, registryRedirection.TargetHive, registryRedirection.TargetKey );
		}

		[Log(Args = true)]
		protected virtual void Redirect(RegistryHiveType sourceHive, string sourceKey, RegistryHiveType targetHive, string targetKey) {
			var aFullSourceKey = RegistryModule.GetFullKey(sourceHive, sourceKey);
			var aFullTargetKey = RegistryModule.GetFullKey(targetHive, targetKey);

			_logManager.WriteDebug( "source : " + aFullSourceKey );
			_logManager.WriteDebug( "target : " + aFullTargetKey );

			// If the source key doesnt exist, create it
			var aHasSource = _registryManager.HasKey(aFullSourceKey);
			// Both keys must exist before redirection, so missing ones are created first; a
			// failure throws and stops this item.
			if( !aHasSource )
			{
				TryCreateKey( aFullSourceKey );
			}

			// If the target key doesnt exist, create it
			var aHasDestination = _registryManager.HasKey(aFullTargetKey);
			if( !aHasDestination ) {
				TryCreateKey( aFullTargetKey );
			}

			// Reformat the hive and key names; dont want to send through .NET registry stuff because we are going into the user hives
			aFullSourceKey = ReformatKey( aFullSourceKey );
			aFullTargetKey = ReformatKey( aFullTargetKey );

			// Redirect
			_brisatecContainerService.Redirect( aFullSourceKey, aFullTargetKey );
		}

		[Log(Args = true)]
		protected virtual void Unredirect(RegistryHiveType sourceHive, string sourceKey, RegistryHiveType targetHive, string targetKey) {
			var aFullSourceKey = RegistryModule.GetFullKey(sourceHive, sourceKey);
			var aFullTargetKey = RegistryModule.GetFullKey(targetHive, targetKey);

			// Reformat the hive and key names; dont want to send through .NET registry stuff because we are going into the user hives
			aFullSourceKey = ReformatKey( aFullSourceKey );
			aFullTargetKey = ReformatKey( aFullTargetKey );

			// Unredirect failures are only logged, so logoff goes on with the other items.
			try {
				// Attempt to unredirect
				_brisatecContainerService.Unredirect( aFullSourceKey, aFullTargetKey );
			} catch(Exception ex) {
				// Format reason
				string aWarnReason = string.Format("error unredirectng. {0} {1}.", ex.GetType().Name, ex.Message);

				// Warn
				_logManager.WriteWarning( aWarnReason);
			}
		}

		[Log(Args = true)]
		protected virtual void TryCreateKey(string key) {
			try
			{
				// Create the key if it doesnt exist
				var aHasKey = _registryManager.HasKey(key);
				// The caller has already checked existence; checking again here keeps this method
				// correct when called on its own.
				if (!aHasKey)
				{
					_logManager.WriteDebug("key does not exist, creating");

					// Create the key
					_registryManager.CreateSubKey(key);
				}
			}
			catch (Exception ex)
			{
				// Format warning reason
				var aReason = string.Format("error creating key. {0} {1}.  Note: If your trying to create a key in the root of some hives, that wont work!", ex.GetType().Name, ex.Message);

				// Log error
				_logManager.WriteError(aReason);

				// Throw and let the module error handler get it
				throw new Exception(aReason, ex);
			}
		}

		/// <summary>
		/// Changes the full hive name at the start to its short form, for example
		/// "HKEY_CURRENT_USER\\Software\\X" to "hkcu\\Software\\X"; any other root throws
		/// ArgumentException.
		/// </summary>
		private static string ReformatKey(string key) {
			// Define helper method
			string ReplaceFirstOccurrence(string source, string find, string replace) {
				// Retrieve the first instance index
				var aIndex = source.IndexOf(find, StringComparison.OrdinalIgnoreCase);  // GIGO, this should go fine

				// Remove the find, insert replace
				return source.Remove(aIndex, find.Length).Insert(aIndex, replace);
			}

			// IndexOf finds the match at index 0 because StartsWith has just held with the same
			// comparison.
			if( key.StartsWith( "HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase ) ) {
				return ReplaceFirstOccurrence(key, "HKEY_LOCAL_MACHINE", "hklm");
			} else if( key.StartsWith( "HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase ) ) {
				return ReplaceFirstOccurrence( key, "HKEY_CURRENT_USER", "hkcu" );
			} else if( key.StartsWith( "HKEY_USERS", StringComparison.OrdinalIgnoreCase ) ) {
				return ReplaceFirstOccurrence( key, "HKEY_USERS", "hku" );
			}
			else
			{
				throw new ArgumentException("Unexpected root key : " + key);
			}
		}

		#endregion
	}
}
