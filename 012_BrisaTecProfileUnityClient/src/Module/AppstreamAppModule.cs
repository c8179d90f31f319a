/*
 * Registers app-stream applications for the current user with the container service at logon.
 * Logon first checks that at least one entry passes its filter, then hands each entry to the
 * module error handler. The per-entry step re-checks the filter, skips the entry when the agent
 * service is not installed, resolves the current Windows account to a SID and passes that, a fresh
 * GUID and the entry's fields to the container service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using System.Security.Principal;
using AppStreamApp = BrisaTec.ProfileUnity.Client.Common.Model.AppstreamApp;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class AppstreamAppModule : IAppstreamAppModule
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPhotonAgentService _photonAgentService;

        public AppstreamAppModule(ILogManager logManager,
            IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
            IBrisatecContainerService brisatecContainerService, IPhotonAgentService photonAgentService)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _brisatecContainerService = brisatecContainerService;
            _photonAgentService = photonAgentService;
        }

        #region IAppstreamAppModule

        public virtual void Logon(IList<AppStreamApp> appstreamApps)
        {
            if (ShouldLogonBePerformed(appstreamApps))
                Process(appstreamApps);
        }

        #endregion

        private bool ShouldLogonBePerformed(IEnumerable<AppStreamApp> appstreamApps)
        {
            // Any returns on the first entry whose filter passes, so a list where none pass does
            // no work at all.
            return appstreamApps.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void Process(IList<AppStreamApp> appstreamApps)
        {
            _logManager.WriteInfo("ShortcutModule.ProcessLogon start");
            foreach (var appStreamApp in appstreamApps)
            {
                // Each entry runs inside the error handler, so an exception from one entry, such
                // as the rethrown SID failure, goes to the handler.
                _moduleErrorHandler.Handle(Model.Module.AppstreamApps, () => { Process(appStreamApp); });
            }
            _logManager.WriteInfo("ShortcutModule.ProcessLogon end");
        }

        [Log]
        protected virtual void Process(AppStreamApp appstreamApp)
        {
            if (!_filterModule.Process(appstreamApp.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // Checked per entry and only after the filter has passed.
            if (!_photonAgentService.IsInstalled())
            {
                _logManager.WriteDebug("appStreamDetected == false, will not process");
                return;
            }

            _logManager.WriteDebug(appstreamApp);

            var sid = WindowsIdentity.GetCurrent().Name;
            SecurityIdentifier sd;
            try
            {
                // An empty name yields a null SID, which reaches the container service as null; a
                // failed translation is logged and rethrown, so nothing is registered for this
                // entry.
                sd = string.IsNullOrEmpty(sid) ? null : (SecurityIdentifier)new NTAccount(sid).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"could not retrieve sid, error {e.GetType().Name} {e.Message}");
                throw;
            }

            // A new GUID is generated on every call, so the same app processed on two logons is
            // registered under different ids.
            _brisatecContainerService.AddAppStreamInfo(Guid.NewGuid().ToString(), sd?.ToString(), appstreamApp.Name,
                appstreamApp.Target, appstreamApp.Arguments, appstreamApp.StartIn, appstreamApp.Icon, appstreamApp.IconIndex);
        }
    }
}
