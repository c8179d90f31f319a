/*
 * Runs the license service interactively in a console window, not under the service control
 * manager. Start subscribes to Windows session-switch events and starts the service. It then
 * blocks reading commands: "login:N" publishes a license login request for N through the test
 * message manager, and "update:N" sends a user status for N. "exit" or "quit" unsubscribes, stops
 * the service and returns.
 */
using System;
using System.Diagnostics;
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.License.Service.Framework
{
    class ServiceRunnerAsConsole
    {
        private readonly ILicenseService _service;
        IMessageTestManager _msgMgr;


        public ServiceRunnerAsConsole(ILicenseService service,ILogManager logManager,IMessageManagerClient client,IMessageTestManager testClient)
        {
            _service = service;
            _msgMgr = testClient;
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

            while (true)
            {
                // Input is trimmed and lowercased, so " LOGIN: 7 " becomes "login: 7". A null from
                // ReadLine is treated as an empty line and ignored.
                string name = (Console.ReadLine() ?? "").Trim().ToLower();
                if (name == "exit" || name == "quit")
                {
                    OnStop();
                    return;
                }
              

                Int32 num;
                // The text after the prefix is parsed, so "login:42" gives Substring(6, 2) = "42"
                // and publishes 42. A line that matches no command, or has no number after the
                // prefix, does nothing.
                if (name.Contains("login:") &&  Int32.TryParse(name.Substring("login:".Length,name.Length - "login:".Length),out num))
                {
                    _msgMgr.PublishLicenseLoginRequest(num);
                }

                if (name.Contains("update:"))
                {
                    Int32 number;
                    if (Int32.TryParse(name.Substring("update:".Length, name.Length - "update:".Length), out number))
                    {
                        _msgMgr.UserStatus(number);
                    }
               }
            }
        }

        protected void OnStop()
        {
            SystemEvents.SessionSwitch -= SystemEventsOnSessionSwitch;
            _service.OnStop();
            _msgMgr = null;
        }

        private void SystemEventsOnSessionSwitch(object sender, SessionSwitchEventArgs sessionSwitchEventArgs)
        {
            // Pairs the switch reason with this process's session id before handing it to the
            // service.
            var args = new SessionChangeEventArgs(
                sessionSwitchEventArgs.Reason,
                Process.GetCurrentProcess().SessionId);

            _service.OnSessionChange(args);
        }


    }
}
