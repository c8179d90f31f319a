/*
 * Adapts an IService to the .NET ServiceBase host. The constructor copies the service's capability
 * flags and opts into preshutdown notifications. The callbacks forward to the wrapped service, and
 * every one logs any exception before rethrowing it. Run blocks in ServiceBase.Run until the
 * service stops, and only then does Main continue.
 */
using System;
using System.ServiceProcess;
using System.Reflection;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Service.Framework
{
  public class ServiceRunnerAsWindowsService : ServiceBase
  {
    readonly ILogManager _logManager;

    private readonly IService _service;

    public ServiceRunnerAsWindowsService(IService service, ILogManager logManager)
    {
      _service = service;
      _logManager = logManager;

      ServiceName = _service.ServiceName;
      CanStop = _service.CanStop;
      CanPauseAndContinue = _service.CanPauseAndContinue;
      AutoLog = _service.AutoLog;
      // This is forced on whatever the wrapped service reports, so session changes always reach
      // IService.OnSessionChange.
      CanHandleSessionChangeEvent = true;

      // This runs in the constructor so the accepted-commands mask already includes preshutdown
      // before Run hands the object to ServiceBase.Run.
      RegisterForPreShutdownEvent();
    }

    // https://stackoverflow.com/questions/262717/windows-service-with-preshutdown-notification
    private void RegisterForPreShutdownEvent()
    {
      _logManager.WriteDebug("ServiceRunnerAsWindowsService.RegisterForPreShutdownEvent Begin");

      // get the private field using reflection
      var info = typeof(ServiceBase).GetField("acceptedCommands", BindingFlags.Instance | BindingFlags.NonPublic);
      // The lookup needs a private ServiceBase field with exactly this name; if it is absent,
      // construction throws and Main returns 1.
      if (info == null) throw new ApplicationException("acceptedCommands field not found");

      var value = (int) info.GetValue(this);
      info.SetValue(this, value | 0x100); // Add SERVICE_ACCEPT_PRESHUTDOWN

      _logManager.WriteDebug("ServiceRunnerAsWindowsService.RegisterForPreShutdownEvent End");
    }

    protected override void OnCustomCommand(int command)
    {
      try
      {
        const int SERVICE_CONTROL_PRESHUTDOWN = 0x0f;
        if (command == SERVICE_CONTROL_PRESHUTDOWN)
        {
          // The preshutdown work runs first, and then Stop() takes the normal stop path, so
          // ClientService.OnStop still runs during a system shutdown.
          OnPreShutdown();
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
        throw;
      }
    }

    public virtual void Run()
    {
      try
      {
        _logManager.WriteDebug("ServiceRunnerAsWindowsService.Run Begin");
        ServiceBase.Run(this);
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
        // Asks the service controller for 60 more seconds, which covers the cleanup and watcher
        // setup in ClientService.OnStart.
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
        // The reason is cast by numeric value, so both runners pass the same Win32 reason type to
        // the service.
        _service.OnSessionChange(new SessionChangeEventArgs((Microsoft.Win32.SessionSwitchReason)changeDescription.Reason, changeDescription.SessionId));
      }
      catch (Exception ex)
      {
        _logManager.WriteError(ex);
        throw;
      }
    }
  }
}
