/*
 * Hosts an IService in a console window for /debug runs. It starts the service, forwards session
 * switch events to it, and blocks on input until exit or quit is typed, then stops the service.
 */
using System;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Service.Framework
{
  public class ServiceRunnerAsConsole
  {
    readonly IService _service;

    public ServiceRunnerAsConsole(IService service)
    {
      _service = service;
    }

    public void Start(string[] args)
    {
      OnStart(args);
    }

    protected void OnStart(string[] args)
    {
      Console.SetWindowSize(150, 50);

      SystemEvents.SessionSwitch += SystemEventsOnSessionSwitch;

      _service.OnStart(args);

      string input;
      // Input is trimmed and lowercased, so " Exit " also ends the loop, and a null read counts as
      // empty.
      do
      {
        input = (Console.ReadLine() ?? "").Trim().ToLower();
      } while (input != "exit" && input != "quit");

      OnStop();
    }

    protected void OnStop()
    {
      SystemEvents.SessionSwitch -= SystemEventsOnSessionSwitch;

      _service.OnStop();
    }

    private void SystemEventsOnSessionSwitch(object sender, SessionSwitchEventArgs sessionSwitchEventArgs)
    {
      _service.OnSessionChange(new SessionChangeEventArgs(sessionSwitchEventArgs.Reason, System.Diagnostics.Process.GetCurrentProcess().SessionId));
    }
  }
}
