/*
 * Adapts an IService to the Windows service control manager. The constructor copies the wrapped
 * service's name and capability flags and turns on session-change notifications. It also uses
 * reflection to patch ServiceBase's private accepted-commands mask so the preshutdown control is
 * delivered. Each handler logs begin and end, delegates to the wrapped service, and logs then
 * rethrows any exception. Preshutdown arrives through OnCustomCommand as code 15, which runs the
 * service's preshutdown hook and then calls Stop, so OnStop follows. Run blocks inside
 * ServiceBase.Run until the service ends.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Microsoft.Win32;
using System;
using System.Reflection;
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.License.Service.Framework
{
    public class ServiceRunnerAsWindowsService : ServiceBase
    {
        /// <summary>
        /// Receives debug traces and every exception caught by the handlers before it is rethrown.
        /// </summary>
        private readonly ILogManager _logManager;
        /// <summary>
        /// Wrapped service: supplies the settings read in the constructor and receives every
        /// forwarded callback.
        /// </summary>
        private readonly IService _service;

        public ServiceRunnerAsWindowsService(IService service, ILogManager logManager)
        {
            _service = service;
            _logManager = logManager;
            // These values are set before Run hands the instance to the service control manager.
            ServiceName = _service.ServiceName;
            CanStop = _service.CanStop;
            CanPauseAndContinue = _service.CanPauseAndContinue;
            AutoLog = _service.AutoLog;
            // This adds the session-change bit to the accepted mask before the preshutdown bit is
            // ORed in below.
            CanHandleSessionChangeEvent = true;
            // Called in the constructor so the extra accepted control is already in the mask when
            // Run registers this instance.
            RegisterForPreShutdownEvent();
        }

        private void RegisterForPreShutdownEvent()
        {
            _logManager.WriteDebug("ServiceRunnerAsWindowsService.RegisterForPreShutdownEvent Begin");
            // ServiceBase exposes no public switch for preshutdown, so its private
            // accepted-controls field is edited directly.
            var acceptedCommandsField = typeof(ServiceBase).GetField("acceptedCommands", BindingFlags.Instance | BindingFlags.NonPublic);
            // If the field is not found, construction fails and the service never reaches Run.
            if (acceptedCommandsField == null) throw new ApplicationException("acceptedCommands field not found");
            var value = (int)acceptedCommandsField.GetValue(this);
            // 0x100 is the Win32 accept-preshutdown bit. ORing it keeps the existing bits, e.g.
            // 0x81 becomes 0x181.
            acceptedCommandsField.SetValue(this, value | 0x100);
            _logManager.WriteDebug("ServiceRunnerAsWindowsService.RegisterForPreShutdownEvent End");
        }

        protected override void OnCustomCommand(int command)
        {
            try
            {
                // ServiceBase passes controls it does not handle itself to this method, so
                // preshutdown ends up here.
                if (command == 15) //preshutdown SERVICE_CONTROL_PRESHUTDOWN = 0xf
                {
                    OnPreShutdown();
                    // Stop leads to OnStop, so the wrapped service sees OnPreShutdown first and
                    // then OnStop.
                    Stop();
                }
                else
                {
                    base.OnCustomCommand(command);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                // Rethrowing after logging preserves the original stack trace and lets ServiceBase
                // see the failure.
                throw;
            }
        }

        public virtual void Run()
        {
            try
            {
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.Run Begin");
                Run(this);
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.Run End");
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                throw;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnStart Begin");
                // Asks the control manager for 60 more seconds before the start is treated as
                // hung. The wrapped OnStart must finish within that time.
                RequestAdditionalTime(60000);
                _service.OnStart(args);
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnStart End");
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnStop Begin");
                // Grants the wrapped OnStop the same 60-second allowance, covering stops that come
                // from preshutdown too.
                RequestAdditionalTime(60000);
                _service.OnStop();
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnStop End");
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                throw;
            }
        }

        /// <summary>
        /// Called from OnCustomCommand on code 15. Unlike start and stop, it requests no additional
        /// time.
        /// </summary>
        protected virtual void OnPreShutdown()
        {
            try
            {
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnPreShutdown Begin");
                _service.OnPreShutdown();
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnPreShutdown End");
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                throw;
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnShutdown Begin");
                _service.OnShutdown();
                _logManager.WriteDebug("ServiceRunnerAsWindowsService.OnShutdown End");
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                throw;
            }
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            try
            {
                // The reason is passed as its number, so each member maps to the
                // SessionSwitchReason with the same value, e.g. 1 to 1.
                _service.OnSessionChange(new SessionChangeEventArgs((SessionSwitchReason)(int)changeDescription.Reason, changeDescription.SessionId));
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                throw;
            }
        }
    }
}
