/*
 * Hosts an IService as a Windows service by subclassing ServiceBase, copying the service's name
 * and capability flags in the constructor and forwarding each service callback to it. Pre-shutdown
 * support goes beyond what ServiceBase exposes: the accepted-controls mask is changed by
 * reflection, the timeout is set through the service control manager, and the pre-shutdown control
 * code is caught in OnCustomCommand. SetToStopPending lets the hosted service report progress to
 * the SCM during a long stop.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    public class ServiceRunnerAsWindowsService : ServiceBase
    {
        /// <summary>
        /// P/Invoke wrappers into advapi32 for service calls that ServiceBase does not offer.
        /// </summary>
        private static class NativeMethods
        {
            private struct SERVICE_PRESHUTDOWN_INFO
            {
                public uint dwPreshutdownTimeout;
            }

            private enum SERVICE_STATE : uint
            {
                SERVICE_STOPPED = 0x00000001,
                SERVICE_START_PENDING = 0x00000002,
                SERVICE_STOP_PENDING = 0x00000003,
                SERVICE_RUNNING = 0x00000004,
                SERVICE_CONTINUE_PENDING = 0x00000005,
                SERVICE_PAUSE_PENDING = 0x00000006,
                SERVICE_PAUSED = 0x00000007
            }

            /// <summary>
            /// Fields stay in the native SERVICE_STATUS order, because the struct is marshalled by
            /// position.
            /// </summary>
            private struct SERVICE_STATUS
            {
                public int serviceType;
                public int currentState;
                public int controlsAccepted;
                public int win32ExitCode;
                public int serviceSpecificExitCode;
                public int checkPoint;
                public int waitHint;
            }

            private enum ServiceConfig2InfoLevel
            {
                SERVICE_CONFIG_DESCRIPTION = 0x00000001,
                SERVICE_CONFIG_FAILURE_ACTIONS = 0x00000002,
                SERVICE_CONFIG_PRESHUTDOWN_INFO = 0x00000007
            }

            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern int ChangeServiceConfig2(IntPtr hService,
                ServiceConfig2InfoLevel dwInfoLevel, ref SERVICE_PRESHUTDOWN_INFO lpInfo);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName,
                uint dwDesiredAccess);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName,
                uint dwDesiredAccess);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool CloseServiceHandle(IntPtr hSCObject);

            [DllImport("advapi32.dll")]
            private static extern bool SetServiceStatus(IntPtr hServiceStatus,
                ref SERVICE_STATUS lpServiceStatus);

            /// <summary>
            /// Throws with the Win32 error code when the SCM rejects the new timeout; the handle
            /// must have been opened with change-config access.
            /// </summary>
            public static void SetPreShutdownTimeout(IntPtr serviceHandle, uint milliseconds)
            {
                var info = new SERVICE_PRESHUTDOWN_INFO
                {
                    dwPreshutdownTimeout = milliseconds
                };
                var changeServiceConfig2 = ChangeServiceConfig2(serviceHandle,
                    ServiceConfig2InfoLevel.SERVICE_CONFIG_PRESHUTDOWN_INFO, ref info);
                // ChangeServiceConfig2 returns nonzero on success, so zero means failure.
                // GetLastWin32Error is only meaningful if SetLastError is set on the import.
                if (changeServiceConfig2 == 0)
                    throw new Exception($"SetPreShutdownTimeout Error 0x{Marshal.GetLastWin32Error():X}");
            }

            /// <summary>
            /// Reports stop-pending to the SCM with a 5-second wait hint and a fixed own-process
            /// service type. The checkpoint should grow with each call so the SCM sees progress.
            /// </summary>
            public static void SetToStopPending(IntPtr serviceHandle, int checkpoint)
            {
                var status = new SERVICE_STATUS
                {
                    currentState = (int)SERVICE_STATE.SERVICE_STOP_PENDING,
                    serviceType = 0x00000010, // SERVICE_WIN32_OWN_PROCESS
                    serviceSpecificExitCode = 0,
                    checkPoint = checkpoint,
                    waitHint = 5000 //  5 seconds
                };
                var setServiceStatus = SetServiceStatus(
                    serviceHandle,
                    ref status);
                if (!setServiceStatus)
                    throw new Exception($"SetToStopPending Error 0x{Marshal.GetLastWin32Error():X}");
            }
        }

        private readonly ILogManager _logManager;
        private readonly IService _service;

        /// <summary>
        /// The ServiceBase properties are set here, before Run, because ServiceBase reads them when
        /// the service registers. Session-change events are always accepted. A failing timeout call
        /// throws out of the constructor, while a failing AcceptPreShutdown only logs.
        /// </summary>
        public ServiceRunnerAsWindowsService(ILogManager logManager, IService service)
        {
            _logManager = logManager;
            _service = service;
            ServiceName = _service.ServiceName;
            CanStop = _service.CanStop;
            CanPauseAndContinue = _service.CanPauseAndContinue;
            CanShutdown = _service.CanShutdown;
            AutoLog = _service.AutoLog;
            CanHandleSessionChangeEvent = true;
            if (_service.CanPreShutdown) AcceptPreShutdown();
            // The service is opened by name through the SCM, so this works before Run.
            if (_service.PreShutdownTimeout > 0) SetPreShutdownTimeout(_service.PreShutdownTimeout);
        }

        public void Run()
        {
            Run(this);
        }

        /// <summary>
        /// ServiceHandle is filled by ServiceBase once the service is running, so call this only
        /// from inside a callback such as OnStop.
        /// </summary>
        public void SetToStopPending(int checkpoint)
        {
            _logManager.WriteDebug($"Start ServiceRunnerAsWindowsService.SetToStopPending {checkpoint}");
            NativeMethods.SetToStopPending(ServiceHandle, checkpoint);
            _logManager.WriteDebug("Stop ServiceRunnerAsWindowsService.SetToStopPending");
        }

        /// <summary>
        /// The hosted service acts before the base handler, here and likewise in OnStop and
        /// OnShutdown.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _service.OnStart(args);
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            _service.OnStop();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            _service.OnShutdown();
            base.OnShutdown();
        }

        protected virtual void OnPreShutdown()
        {
            _service.OnPreShutdown();
        }

        /// <summary>
        /// 0x0F is the pre-shutdown control code. ServiceBase has no handler for it, so it arrives
        /// here, triggers OnPreShutdown, and is then passed to the hosted service like any other
        /// custom command.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            if (command == 0x0F) OnPreShutdown();
            _service.OnCustomCommand(command);
            base.OnCustomCommand(command);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // The cast maps SessionChangeReason to SessionSwitchReason by number; both enums
            // number their members from the same WTS session codes.
            _service.OnSessionChange(new SessionChangeEventArgs((Microsoft.Win32.SessionSwitchReason)changeDescription.Reason, changeDescription.SessionId));
            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// Writes 0x100 into ServiceBase's private acceptedCommands field so the SCM sends
        /// pre-shutdown notices. If the field is missing or the write fails, a warning is logged
        /// and the service runs without pre-shutdown.
        /// </summary>
        private void AcceptPreShutdown()
        {
            _logManager.WriteDebug("Start ServiceRunnerAsWindowsService.AcceptPreShutdown");
            try
            {
                var acceptedCommandsFieldInfo = typeof(ServiceBase).GetField("acceptedCommands",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (acceptedCommandsFieldInfo == null)
                    throw new Exception("acceptedCommands field not found");
                var value = (int)acceptedCommandsFieldInfo.GetValue(this);
                _logManager.WriteDebug($"   AcceptPreShutdown value : {value}");
                _logManager.WriteDebug("   AcceptPreShutdown setting acceptedCommands");
                // The OR keeps the stop, shutdown and session flags already derived from the
                // properties set before this call.
                acceptedCommandsFieldInfo.SetValue(this, value | 0x00000100 /* SERVICE_ACCEPT_PRESHUTDOWN */);
                value = (int)acceptedCommandsFieldInfo.GetValue(this);
                _logManager.WriteDebug($"   AcceptPreShutdown value : {value}");
            }
            catch (Exception exception)
            {
                _logManager.WriteWarning(
                    $"   ServiceRunnerAsWindowsService.AcceptPreShutdown {exception.GetType().Name} {exception.Message} {exception.StackTrace}");
            }

            _logManager.WriteDebug("Stop ServiceRunnerAsWindowsService.AcceptPreShutdown");
        }

        /// <summary>
        /// Opens the SCM with connect rights and the service by name with change-config rights,
        /// then sets the timeout. Both handles are closed in the finally, service first, even when
        /// the call throws.
        /// </summary>
        private void SetPreShutdownTimeout(uint milliseconds)
        {
            _logManager.WriteDebug($"Start ServiceRunnerAsWindowsService.SetPreShutdownTimeout {milliseconds}");
            var scManager = NativeMethods.OpenSCManager(null, null, 0x0001 /* SC_MANAGER_CONNECT */);
            var serviceHandle = NativeMethods.OpenService(scManager, ServiceName, 0x0002 /* SERVICE_CHANGE_CONFIG */);
            try
            {
                NativeMethods.SetPreShutdownTimeout(serviceHandle, milliseconds);
            }
            finally
            {
                if (serviceHandle != IntPtr.Zero) NativeMethods.CloseServiceHandle(serviceHandle);
                if (scManager != IntPtr.Zero) NativeMethods.CloseServiceHandle(scManager);
            }
            _logManager.WriteDebug("Stop ServiceRunnerAsWindowsService.SetPreShutdownTimeout");
        }
    }
}
