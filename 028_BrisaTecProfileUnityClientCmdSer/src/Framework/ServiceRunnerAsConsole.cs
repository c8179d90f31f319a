/*
 * Hosts an IService in a console window. It starts the service, forwards session switches from
 * SystemEvents, and blocks on console input until "exit" or "quit" is typed, then stops the
 * service. Start returns only after OnStop has run.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    public class ServiceRunnerAsConsole
    {
        private readonly IService _service;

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

            string consoleReadLine;
            do
            {
                // Input is trimmed and lower-cased, so " Exit " also ends the loop.
                consoleReadLine = (Console.ReadLine() ?? "").Trim().ToLower();
            } while (consoleReadLine != "exit" && consoleReadLine != "quit");

            OnStop();
        }

        protected void OnStop()
        {
            SystemEvents.SessionSwitch -= SystemEventsOnSessionSwitch;

            _service.OnStop();
        }

        private void SystemEventsOnSessionSwitch(object sender, SessionSwitchEventArgs sessionSwitchEventArgs)
        {
            // The session id is taken from this process, not from the event.
            _service.OnSessionChange(new SessionChangeEventArgs(sessionSwitchEventArgs.Reason,
                Process.GetCurrentProcess().SessionId));
        }
    }
}
