/*
 * Restarts the user app service at logon, but only when at least one privilege elevation or
 * application restriction passes its filter. Logon checks those filters first. ProcessLogon then
 * runs the parameterless overload through the module error handler under the PrivilegeElevation
 * module. That overload stops early if the stored settings already have elevation enabled or if
 * the service is not installed; otherwise it launches an asynchronous stop-and-start command.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Framework.Common.Files;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using Model_ModuleEnum = BrisaTec.ProfileUnity.Client.Model.Module;

namespace BrisaTec.ProfileUnity.Client.Module {
	internal class BrisatecUserAppXmlModule : IBrisatecUserAppXmlModule {

		#region constructor

		public BrisatecUserAppXmlModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IBrisatecUserAppXml brisatecUserAppXml, IBrisatecUserAppService brisatecUserAppService, ICommandLineManager commandLineManager) {
			_logManager = logManager;
			_filterModule = filterModule;
			_moduleErrorHandler = moduleErrorHandler;
			_brisatecUserAppXml = brisatecUserAppXml;
			_brisatecUserAppService = brisatecUserAppService;
			_commandLineManager = commandLineManager;
		}

		#endregion

		#region fields

		private readonly ICommandLineManager _commandLineManager;
		private readonly IFilterModule _filterModule;
		private readonly ILogManager _logManager;
		private readonly IBrisatecUserAppService _brisatecUserAppService;
		private readonly IBrisatecUserAppXml _brisatecUserAppXml;
		private readonly IModuleErrorHandler _moduleErrorHandler;

		#endregion

		#region api

		#region logon
		public virtual void Logon(IList<PrivilegeElevation> privilegeElevations, IList<ApplicationRestriction> appRestrictions) {
			//validate
			if( !ShouldLogonBePerformed( privilegeElevations, appRestrictions ) )
				return;
			
			//process
			ProcessLogon( privilegeElevations, appRestrictions );
		}
		
		/// <summary>
		/// Returns true once any filter in either list passes, checking elevations before
		/// restrictions. Any stops at the first pass, so later filters are not evaluated. Two empty
		/// lists give false.
		/// </summary>
		private bool ShouldLogonBePerformed(IList<PrivilegeElevation> privilegeElevations,
									 IList<ApplicationRestriction> appRestrictions) {
			// Validate
			if( privilegeElevations.Any( x => _filterModule.Process( x.Filter ) ) )
				return true;

			// Validate
			if( appRestrictions.Any( x => _filterModule.Process( x.Filter ) ) )
				return true;

			return false;
		}
		#endregion

		#endregion

		#region Private method

		#region logon
		[Log(Level = MessageLevel.Info)]
		protected void ProcessLogon(IList<PrivilegeElevation> privilegeElevations, IList<ApplicationRestriction> appRestrictions) {
			// The lists are not passed on, because the handler calls the parameterless overload;
			// they only matter to the filter check in Logon.
			_moduleErrorHandler.Handle( Model_ModuleEnum.PrivilegeElevation, ProcessLogon );
		}

		[Log(Args = true)]
		protected virtual void ProcessLogon() {
			//noop if already running locally
			if(_brisatecUserAppXml.Get()?.ElevationEnabled == true) {
				_logManager.WriteDebug("settings elevation enabled is already true, done");
				return;
			}

			//will noop if not configured
			if( !_brisatecUserAppService.IsInstalled() ) {
				_logManager.WriteDebug("user app service is not installed, done");
				return;
			}

			//kick off async stop and restart process w/ local system privilege
			_logManager.WriteDebug("launching async process to restart service");
			// Under cmd /c, && runs sc start only when sc stop exits with success, so a failing
			// stop leaves the start unrun. The service name is fetched once for each command.
			_commandLineManager.RunAsync("cmd.exe", $"/c sc stop {_brisatecUserAppService.Name()} && sc start {_brisatecUserAppService.Name()}");
		}

		#endregion


		#endregion

	}
}
