/*
 * Watches process creation and exit through a kernel driver opened at a device path, and
 * republishes each batch of changes as a ProcessChanged event carrying the process id, session id
 * and short name. Start acts only when trigger jobs for process creation or destruction exist: it
 * starts two Windows services, polls until both run, switches the driver's monitoring on, then
 * registers a named event with the driver and starts a monitor thread that waits on it. Each
 * signal of that event spawns a short-lived worker that asks the driver for up to five records
 * over an overlapped DeviceIoControl. The worker turns those records into changes, using a
 * pid-to-session cache so an exit can be tagged with the session seen at creation. Stop sets a
 * flag, signals a stop event, waits briefly for workers, then deregisters the client index the
 * driver handed out. PauseProcess and ResumeProcess attach to and detach from a process as a
 * debugger.
 */
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    /// <summary>
    /// Start and Stop are serialized by _lock. _started records whether Start got through every
    /// step, so Stop only tears down the driver registration after a complete start.
    /// </summary>
    internal class ProcessMonitorManager : IProcessMonitorManager
    {
        private readonly ILogManager _logManager;
        /// <summary>
        /// Consulted only in Start, to decide whether any trigger job needs process notifications
        /// at all.
        /// </summary>
        private readonly IJobManager _jobManager;
        /// <summary>
        /// Starts the two services the driver path depends on, and asserts that they are running.
        /// </summary>
        private readonly IServiceManager _serviceManager;

        /// <summary>
        /// Remembers the session of each process seen being created, so a later exit record, which
        /// is tagged only by pid, can still be given a session. It is shared by all worker threads,
        /// hence its internal lock.
        /// </summary>
        private readonly ProcessSessionCache _processSessionCache = new ProcessSessionCache();

        /// <summary>
        /// Counts running activity workers. Each worker increments it on entry and calls Set in its
        /// finally block, and StopListening waits on it before closing the stop event.
        /// </summary>
        private readonly IncrementResetEvent _resetEvent = new IncrementResetEvent(false);
        
        /// <summary>
        /// Index the driver returned for this client from IOCTL_PROCOBSRV_ADD_CLIENT. Every
        /// GET_PROCINFO request and the final REM_CLIENT send it back, so it must stay unchanged
        /// between Listen and StopListening.
        /// </summary>
        private uint _clientIndex;
        /// <summary>
        /// Manual-reset unnamed event created by Listen. Once set it stays signaled, so the monitor
        /// thread sees it on every later wait until StopListening closes it.
        /// </summary>
        private IntPtr _stopMonitoringEvent = IntPtr.Zero;
        /// <summary>
        /// Auto-reset named event whose kernel name is handed to the driver. Each signal releases
        /// exactly one wait in the monitor thread and is taken as notice that records are ready.
        /// </summary>
        private IntPtr _activityEvent = IntPtr.Zero;

        private Thread _monitorThread;

        /// <summary>
        /// Read by the monitor thread after every wait. StopListening sets it before signaling the
        /// stop event, so the thread leaves on that signal or on its next one-second timeout.
        /// </summary>
        private bool _stopMonitorThread;

        /// <summary>
        /// Attaching this process as debugger to the target is how PauseProcess holds it;
        /// DebugActiveProcessStop below detaches again.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool DebugActiveProcess(int dwProcessId);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool DebugActiveProcessStop(int dwProcessId);

        /// <summary>
        /// Takes the private enums below, each marshaled as a 32-bit value, so their bits reach
        /// Win32 unchanged. It is used only by GetDriverHandle to open the device.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile([MarshalAs(UnmanagedType.LPStr)] string filename,
            [MarshalAs(UnmanagedType.U4)] FileAccess access, [MarshalAs(UnmanagedType.U4)] FileShare share,
            IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// bManualReset chooses an event that stays signaled until reset over one that clears
        /// itself after releasing a single waiter. A null name makes the event unnamed.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState,
            string lpName);

        [DllImport("kernel32.dll")]
        private static extern bool SetEvent(IntPtr hEvent);

        /// <summary>
        /// With bWaitAll false it returns the index of the first signaled handle (0 or 1 here),
        /// 0x102 on timeout, or 0xFFFFFFFF on failure. MonitorThreadDoWork branches on exactly
        /// these values.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll,
            uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Every request in this class passes buffers allocated with AllocHGlobal. Only
        /// ActivityThreadDoWork passes an OVERLAPPED and finishes the request with
        /// GetOverlappedResult.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint IoControlCode,
            IntPtr InBuffer,
            int nInBufferSize,
            IntPtr OutBuffer,
            int nOutBufferSize,
            ref uint pBytesReturned,
            [In] IntPtr Overlapped
        );

        /// <summary>
        /// With bWait true it blocks until the overlapped request finishes, then reports how many
        /// bytes went to the output buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetOverlappedResult(
            IntPtr hFile,
            [In] IntPtr Overlapped,
            ref uint lpNumberOfBytesTransferred,
            bool bWait);

        [DllImport("kernel32.dll")]
        private static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);


        /// <summary>
        /// Mirrors the Win32 share bits. GetDriverHandle asks for read and write sharing, and each
        /// worker thread opens its own handle while other handles to the device may be open.
        /// </summary>
        [Flags]
        private enum FileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        /// <summary>
        /// Mirrors Win32 access-mask bits, with the composite members built from the ones above.
        /// Example: FILE_ALL_ACCESS = 0xF0000 | 0x100000 | 0x1FF = 0x1F01FF. Only GenericRead and
        /// GenericWrite are used.
        /// </summary>
        [Flags]
        private enum FileAccess : uint
        {
            AccessSystemSecurity = 0x1000000,
            MaximumAllowed = 0x2000000,
            Delete = 0x10000,
            ReadControl = 0x20000,
            WriteDAC = 0x40000,
            WriteOwner = 0x80000,
            Synchronize = 0x100000,
            StandardRightsRequired = 0xF0000,
            StandardRightsRead = 0x00020000,
            StandardRightsWrite = 0x00020000,
            StandardRightsExecute = 0x00020000,
            StandardRightsAll = 0x1F0000,
            SpecificRightsAll = 0xFFFF,
            FILE_READ_DATA = 0x0001,
            FILE_LIST_DIRECTORY = 0x0001,
            FILE_WRITE_DATA = 0x0002,
            FILE_ADD_FILE = 0x0002,
            FILE_APPEND_DATA = 0x0004,
            FILE_ADD_SUBDIRECTORY = 0x0004,
            FILE_CREATE_PIPE_INSTANCE = 0x0004,
            FILE_READ_EA = 0x0008,
            FILE_WRITE_EA = 0x0010,
            FILE_EXECUTE = 0x0020,
            FILE_TRAVERSE = 0x0020,
            FILE_DELETE_CHILD = 0x0040,
            FILE_READ_ATTRIBUTES = 0x0080,
            FILE_WRITE_ATTRIBUTES = 0x0100,

            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,

            SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
            FILE_ALL_ACCESS = StandardRightsRequired | Synchronize | 0x1FF,
            FILE_GENERIC_READ = StandardRightsRead | FILE_READ_DATA | FILE_READ_ATTRIBUTES | FILE_READ_EA | Synchronize,
            FILE_GENERIC_WRITE = StandardRightsWrite | FILE_WRITE_DATA | FILE_WRITE_ATTRIBUTES | FILE_WRITE_EA |
                                 FILE_APPEND_DATA | Synchronize,
            FILE_GENERIC_EXECUTE = StandardRightsExecute | FILE_READ_ATTRIBUTES | FILE_EXECUTE | Synchronize
        }

        /// <summary>
        /// Holds file attributes and CreateFile flag bits together, since both go in the same
        /// parameter. Only Overlapped is used, which lets the driver handle carry asynchronous
        /// requests.
        /// </summary>
        [Flags]
        private enum FileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        /// <summary>
        /// Creation-disposition values for CreateFile. GetDriverHandle uses OpenExisting, so
        /// nothing is created when the device is absent.
        /// </summary>
        private enum FileMode : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        /// <summary>
        /// Raised on a worker thread, once per activity signal, with the batch of changes read in
        /// that request. Since each signal gets its own thread, handlers can run concurrently.
        /// </summary>
        public event EventHandler<ProcessChangedEventArgs> ProcessChanged;

        /// <summary>
        /// Win32 device path of the driver. Each driver call opens a fresh handle to it and closes
        /// that handle afterwards.
        /// </summary>
        private const string DriverFile = @"\\.\ProcObsrv";

        /// <summary>
        /// Length in chars of each name buffer in ProcessCallbackInfo; the marshaled layout has to
        /// match the driver's.
        /// </summary>
        private const int MAX_PROC = 260;
        /// <summary>
        /// Number of ProcessCallbackInfo records per GET_PROCINFO reply, and the bound of the
        /// record loop in ActivityThreadDoWork.
        /// </summary>
        private const int MAX_INFO_LENGTH = 5;

        /// <summary>
        /// Inputs to CTL_CODE; the four IOCTL codes below differ only in their function number.
        /// </summary>
        private const uint FILE_DEVICE_UNKNOWN = 0x00000022;
        private const uint IOCTL_UNKNOWN_BASE = FILE_DEVICE_UNKNOWN;
        private const uint METHOD_BUFFERED = 0;
        private const uint FILE_READ_ACCESS = 0x00000001;
        private const uint FILE_WRITE_ACCESS = 0x00000002;

        /// <summary>
        /// Worked value: CTL_CODE(0x22, 0x800, 0, 3) = 0x220000 | 0xC000 | 0x2000 | 0 = 0x222000.
        /// Functions 0x801, 0x802 and 0x803 give 0x222004, 0x222008 and 0x22200C.
        /// </summary>
        private static readonly uint
            IOCTL_PROCOBSRV_ACTIVATE_MONITORING = CTL_CODE(IOCTL_UNKNOWN_BASE, 0x800, METHOD_BUFFERED,
                FILE_READ_ACCESS | FILE_WRITE_ACCESS);

        private static readonly uint IOCTL_PROCOBSRV_GET_PROCINFO =
            CTL_CODE(IOCTL_UNKNOWN_BASE, 0x801, METHOD_BUFFERED, FILE_READ_ACCESS | FILE_WRITE_ACCESS);

        private static readonly uint
            IOCTL_PROCOBSRV_ADD_CLIENT = CTL_CODE(IOCTL_UNKNOWN_BASE, 0x802, METHOD_BUFFERED,
                FILE_READ_ACCESS | FILE_WRITE_ACCESS);

        private static readonly uint
            IOCTL_PROCOBSRV_REM_CLIENT = CTL_CODE(IOCTL_UNKNOWN_BASE, 0x803, METHOD_BUFFERED,
                FILE_READ_ACCESS | FILE_WRITE_ACCESS);

        /// <summary>
        /// Serializes Start and Stop against each other; the monitor and worker threads never take
        /// it.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Set only at the end of a Start in which every step succeeded.
        /// </summary>
        private bool _started;

        public ProcessMonitorManager(ILogManager logManager, IJobManager jobManager,
            IServiceManager serviceManager)
        {
            _logManager = logManager;
            _jobManager = jobManager;
            _serviceManager = serviceManager;
        }

        /// <summary>
        /// Only logs when no trigger job listens for process creation or destruction. Otherwise the
        /// order is services, then the wait for them, then driver activation, then client
        /// registration, because the later steps talk to the driver.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                try
                {
                    // Either event type alone is enough to need the driver.
                    if (_jobManager.GetJobs(EventType.ProcessCreated, JobType.Trigger).Any() ||
                        _jobManager.GetJobs(EventType.ProcessDestroyed, JobType.Trigger).Any())
                    {
                        _logManager.WriteDebug("ProcessMonitorManager.Start start");

                        StartRequiredServiceAndDriver();

                        var driverUnavailable = false;
                        // Polls up to 60 times, 3 seconds apart, so a slow service start is waited
                        // out for roughly three minutes.
                        for (int x = 0; x < 60; x++)
                        {
                            try
                            {
                                AssertRequiredServiceAndDriverState();
                                driverUnavailable = false;
                                break;
                            }
                            catch (Exception)
                            {
                                driverUnavailable = true;
                                _logManager.WriteWarning(
                                    "required services lwluserapp and/or brisatec_proc_info are not started, trying again...");
                                Thread.Sleep(3000);
                            }
                        }

                        // After 60 failures the state is checked once more outside the inner try.
                        // Its exception then leaves the loop, is logged below and is rethrown to
                        // the caller.
                        if (driverUnavailable)
                        {
                            AssertRequiredServiceAndDriverState();
                        }

                        // Monitoring is switched on before the client is added. A throw in either
                        // call skips the next line and leaves _started false.
                        StartStop(true);
                        Listen();

                        _started = true;
                        _logManager.WriteDebug("ProcessMonitorManager.Start end");
                    }
                    else
                    {
                        _logManager.WriteDebug("ProcessMonitorManager.Start Skipping, no jobs");
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("ProcessMonitorManager.Start exception");
                    _logManager.WriteError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Only logs when Start skipped or failed. _started is cleared after StopListening returns;
        /// if StopListening throws, _started stays true and the next Stop tries the teardown again.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                try
                {
                    _logManager.WriteDebug("ProcessMonitorManager.Stop start");

                    if (_started)
                    {
                        StopListening();
                    }
                    else
                    {
                        _logManager.WriteDebug("ProcessMonitorManager.Stop not started, done");
                    }

                    _started = false;

                    _logManager.WriteDebug("ProcessMonitorManager.Stop end");
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("ProcessMonitorManager.Stop exception");
                    _logManager.WriteError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true when no exception is thrown, and false when one is caught and logged as a
        /// warning.
        /// </summary>
        public bool PauseProcess(int processId)
        {
            try
            {
                _logManager.WriteDebug("ProcessMonitorManager.PauseProcess start");
                DebugActiveProcess(processId);
                _logManager.WriteDebug("ProcessMonitorManager.PauseProcess end");

                return true;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("ProcessMonitorManager.PauseProcess exception (ok?)");
                _logManager.WriteWarning(ex);
                return false;
            }
        }

        /// <summary>
        /// Pass the value PauseProcess returned as pausedProcess. When it is false nothing is
        /// detached.
        /// </summary>
        public void ResumeProcess(int processId, bool pausedProcess)
        {
            if (pausedProcess)
            {
                try
                {
                    _logManager.WriteDebug("ProcessMonitorManager.ResumeProcess start");
                    DebugActiveProcessStop(processId);
                    _logManager.WriteDebug("ProcessMonitorManager.ResumeProcess end");
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("ProcessMonitorManager.ResumeProcess exception (ok?)");
                    _logManager.WriteWarning(ex);
                }
            }
        }

        /// <summary>
        /// Throws through the service manager if either service is not running. Start uses that
        /// exception as its retry signal.
        /// </summary>
        private void AssertRequiredServiceAndDriverState()
        {
            _serviceManager.AssertStatus("lwluserapp", ServiceControllerStatus.Running);
            _serviceManager.AssertStatus("brisatec_proc_info", ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Starts lwluserapp before brisatec_proc_info. AssertRequiredServiceAndDriverState checks
        /// separately whether they reached Running.
        /// </summary>
        private void StartRequiredServiceAndDriver()
        {
            _serviceManager.Start("lwluserapp", 1000);
            _serviceManager.Start("brisatec_proc_info", 1000);
        }

        /// <summary>
        /// Copying the delegate to a local first means a subscriber removed on another thread
        /// between the check and the call cannot cause a null invocation.
        /// </summary>
        private void RaiseProcessChangedEvent(ProcessChangedEventArgs e)
        {
            var handler = ProcessChanged;

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Sends IOCTL_PROCOBSRV_ACTIVATE_MONITORING with one ActivateInfo whose bActivate carries
        /// start, and expects no output. Only Start calls it, with true. The driver handle and the
        /// unmanaged copy of the struct are released in finally whether or not the request
        /// succeeds.
        /// </summary>
        private void StartStop(bool start)
        {
            var fileHandle = IntPtr.Zero;
            var activateInfoPointer = IntPtr.Zero;

            try
            {
                _logManager.WriteDebug($"ProcessMonitorManager.StartStop start.  start : {start}");

                _logManager.WriteDebug("ProcessMonitorManager.StartStop GetDriveHandle");
                fileHandle = GetDriverHandle();
                if (fileHandle == IntPtr.Zero)
                {
                    throw new Exception("Failed to get driver handle. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                _logManager.WriteDebug("ProcessMonitorManager.StartStop DeviceIoControl");
                var activateInfo = new ActivateInfo();
                activateInfo.bActivate = start;

                activateInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ActivateInfo)));
                Marshal.StructureToPtr(activateInfo, activateInfoPointer, true);

                uint returnedByteCount = 0;
                if (!DeviceIoControl(fileHandle, IOCTL_PROCOBSRV_ACTIVATE_MONITORING,
                    activateInfoPointer, Marshal.SizeOf(typeof(ActivateInfo)),
                    IntPtr.Zero, 0, ref returnedByteCount, IntPtr.Zero))
                {
                    throw new Exception("Failed to activate/deactivate monitoring. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                _logManager.WriteDebug("ProcessMonitorManager.StartStop end");
            }
            catch (Exception ex)
            {
                _logManager.WriteError("ProcessMonitorManager.StartStop exception");
                _logManager.WriteError(ex);
                throw;
            }
            finally
            {
                if (fileHandle != IntPtr.Zero)
                    CloseHandle(fileHandle);
                if (activateInfoPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(activateInfoPointer);
            }
        }

        /// <summary>
        /// Creates both events and hands the activity event's kernel-namespace name to the driver
        /// through IOCTL_PROCOBSRV_ADD_CLIENT. It stores the client index the driver writes back,
        /// then starts the monitor thread. The events stay open in fields because the monitor
        /// thread waits on them; only the driver handle and the marshaling buffers are freed in
        /// finally.
        /// </summary>
        private void Listen()
        {
            var fileHandle = IntPtr.Zero;
            var clientInfoPointer = IntPtr.Zero;
            var returnBufferPointer = IntPtr.Zero;

            try
            {
                _logManager.WriteDebug("ProcessMonitorManager.Listen start");

                _logManager.WriteDebug("ProcessMonitorManager.Listen CreateEvent stopMonitoringEvent");
                // First "close" existing if it exists
                if (_stopMonitoringEvent != IntPtr.Zero)
                {
                    CloseHandle(_stopMonitoringEvent);
                    _stopMonitoringEvent = IntPtr.Zero;
                }

                _logManager.WriteDebug("ProcessMonitorManager.Listen CreateEvent stopMonitoringEvent");
                // Manual reset, initially unsignaled: one SetEvent in StopListening keeps it
                // signaled for every later wait.
                _stopMonitoringEvent = CreateEvent(IntPtr.Zero, true, false, null);
                if (_stopMonitoringEvent == IntPtr.Zero)
                {
                    throw new Exception("Unable to create stop monitoring event. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                _logManager.WriteDebug("ProcessMonitorManager.Listen CreateEvent activityEvent");
                // Built from the local time to the millisecond, so calls a millisecond or more
                // apart get different names. The Global prefix makes the name visible across
                // sessions.
                var eventName = "Global\\" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff");
                // Auto reset: each signal wakes one wait and then clears itself, so each signal
                // leads to one worker thread.
                _activityEvent = CreateEvent(IntPtr.Zero, false, false, eventName);
                if (_activityEvent == IntPtr.Zero)
                {
                    throw new Exception("Failed to create activity event. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                _logManager.WriteDebug("ProcessMonitorManager.Listen GetDriveHandle");
                fileHandle = GetDriverHandle();
                if (fileHandle == IntPtr.Zero)
                {
                    throw new Exception("Failed to get driver handle. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                _logManager.WriteDebug("ProcessMonitorManager.Listen DeviceIoControl");
                // The driver gets the same event under its kernel object path. Example:
                // Global\<stamp> becomes \BaseNamedObjects\Global\<stamp>, which is 48 chars with
                // the 23-char stamp, well under 128.
                var kernEventName = $"\\BaseNamedObjects\\{eventName}";
                _logManager.WriteDebug($"ProcessMonitorManager.Listen kernEventName: {kernEventName}");
                var clientInfo = new ClientInfo();
                // Sized to the 128 chars the marshaler expects. Unused tail chars stay '\0' and
                // end the name; a longer name would be cut at 128.
                clientInfo.EventName = new char[128];

                var eventNameArray = kernEventName.ToCharArray();
                Array.Copy(eventNameArray, clientInfo.EventName, Math.Min(eventNameArray.Length, 128));

                clientInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ClientInfo)));
                Marshal.StructureToPtr(clientInfo, clientInfoPointer, true);

                // Four-byte output buffer into which the driver writes the new client index.
                returnBufferPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));

                uint returnedByteCount = 0;
                // Cleared before the request so a failed registration does not leave the previous
                // index in place.
                _clientIndex = 0;
                if (!DeviceIoControl(fileHandle, IOCTL_PROCOBSRV_ADD_CLIENT,
                    clientInfoPointer, Marshal.SizeOf(typeof(ClientInfo)),
                    returnBufferPointer, Marshal.SizeOf(typeof(uint)), ref returnedByteCount,
                    IntPtr.Zero))
                {
                    throw new Exception("Failed to add client. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                // Read as a 32-bit int and reinterpreted as uint, matching the buffer size.
                _clientIndex = (uint) Marshal.ReadInt32(returnBufferPointer);
                _logManager.WriteDebug($"ProcessMonitorManager.Listen _clientIndex: {_clientIndex}");

                _logManager.WriteDebug("ProcessMonitorManager.Listen start monitor thread");
                // Must be cleared before the thread starts. After a previous Stop it is still
                // true, and the new thread would exit at once.
                _stopMonitorThread = false;
                _monitorThread = new Thread(MonitorThreadDoWork);
                _monitorThread.Priority = ThreadPriority.Highest;
                _monitorThread.Start();

                _logManager.WriteDebug("ProcessMonitorManager.Listen end");
            }
            catch (Exception ex)
            {
                _logManager.WriteError("ProcessMonitorManager.Listen exception");
                _logManager.WriteError(ex);
                throw;
            }
            finally
            {
                if (fileHandle != IntPtr.Zero)
                    CloseHandle(fileHandle);
                if (clientInfoPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(clientInfoPointer);
                if (returnBufferPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(returnBufferPointer);
            }
        }

        /// <summary>
        /// Waits on the stop event (index 0) and the activity event (index 1) and dispatches on the
        /// result. The handle array is taken once at entry, so the thread uses the events Listen
        /// had just created. An exception in one pass is logged and the loop continues.
        /// </summary>
        private void MonitorThreadDoWork()
        {
            _logManager.WriteDebug("ProcessMonitorManager.MonitorThreadOnDoWork start");

            var handles = new IntPtr[] {_stopMonitoringEvent, _activityEvent};
            while (!_stopMonitorThread)
            {
                try
                {
                    // The one-second timeout means the stop flag is rechecked at least once a
                    // second even when nothing is signaled.
                    var waitResult = WaitForMultipleObjects(2, handles, false, 1000);

                    if (_stopMonitorThread)
                    {
                        _logManager.WriteDebug(
                            "ProcessMonitorManager.MonitorThreadOnDoWork _stopMonitorThread == true, done.");
                        break;
                    }

                    // 0x102 is WAIT_TIMEOUT: nothing happened, so wait again.
                    if (waitResult == 0x00000102)
                    {
                        continue;
                    }
                    else if (waitResult == 0xFFFFFFFF)
                    {
                        // Either way the loop ends; the flag only decides whether the failure is
                        // logged as an error.
                        if (_stopMonitorThread)
                        {
                            _logManager.WriteDebug(
                                "ProcessMonitorManager.MonitorThreadOnDoWork _stopMonitorThread == true (and WAIT_FAILED), done.");
                        }
                        else
                        {
                            _logManager.WriteError(
                                "ProcessMonitorManager.MonitorThreadOnDoWork WAIT_FAILED.  Error: " +
                                new Win32Exception(Marshal.GetLastWin32Error()).Message);
                        }

                        break;
                    }
                    else if (waitResult == 0x00000000)
                    {
                        // Index 0 signaled, so the stop event was set.
                        _logManager.WriteDebug(
                            "ProcessMonitorManager.MonitorThreadOnDoWork Stop monitoring message received");
                        break;
                    }
                    else if (waitResult == 0x00000001)
                    {
                        // Index 1 means records are waiting. A new thread per signal fetches them,
                        // so the wait loop never blocks on the driver, and several workers can run
                        // at the same time.
                        if (_stopMonitorThread)
                        {
                            _logManager.WriteDebug(
                                "ProcessMonitorManager.MonitorThreadOnDoWork _stopMonitorThread == true (and waitResult==1), done.");
                            break;
                        }

                        var thread = new Thread(ActivityThreadDoWork);
                        thread.Priority = ThreadPriority.Highest;
                        thread.Start();
                    }
                    else
                    {
                        _logManager.WriteDebug(
                            $"ProcessMonitorManager.MonitorThreadOnDoWork unknown waitResult: {waitResult}");
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("ProcessMonitorManager.MonitorThreadOnDoWork exception");
                    _logManager.WriteError(ex);
                }
            }

            _logManager.WriteDebug("ProcessMonitorManager.MonitorThreadOnDoWork stop");
        }

        /// <summary>
        /// Runs once per activity signal. It opens its own driver handle, builds an OVERLAPPED with
        /// a manual-reset event, and sends the client index as input with a ClientInfo-sized output
        /// buffer for IOCTL_PROCOBSRV_GET_PROCINFO. It blocks until the request completes, turns
        /// the returned records into ProcessChange entries, and raises ProcessChanged once with all
        /// of them.
        /// </summary>
        private void ActivityThreadDoWork()
        {
            var fileHandle = IntPtr.Zero;
            var clientInfoPointer = IntPtr.Zero;
            var clientIndexPointer = IntPtr.Zero;
            var overlappedPointer = IntPtr.Zero;
            var overlappedEvent = IntPtr.Zero;
            // Paired with the Set in finally so StopListening can wait for running workers. It
            // sits before the try, so every path through the try reaches the matching Set.
            _resetEvent.Increment();

            try
            {
                fileHandle = GetDriverHandle();
                if (fileHandle == IntPtr.Zero)
                {
                    throw new Exception("Failed to get driver handle. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                // A manual-reset event in hEvent lets GetOverlappedResult wait for this request
                // alone.
                var overlapped = new Overlapped
                {
                    hEvent = CreateEvent(IntPtr.Zero, true, false, null)
                };
                overlappedEvent = overlapped.hEvent;
                if (overlapped.hEvent == IntPtr.Zero)
                {
                    throw new Exception("Unable to create stop overlapped event. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }


                clientIndexPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));
                // Input buffer: the 4-byte client index from Listen, identifying this client to
                // the driver.
                Marshal.WriteInt32(clientIndexPointer, (int) _clientIndex);

                var clientInfo = new ClientInfo();
                clientInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ClientInfo)));
                // The output buffer is sized to the whole ClientInfo, giving the driver room for
                // MAX_INFO_LENGTH records.
                Marshal.StructureToPtr(clientInfo, clientInfoPointer, true);

                overlappedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Overlapped)));
                // The OVERLAPPED lives in unmanaged memory because the request can finish after
                // DeviceIoControl returns. The block stays allocated until finally, after
                // GetOverlappedResult.
                Marshal.StructureToPtr(overlapped, overlappedPointer, true);

                uint returnedByteCount = 0;
                if (!DeviceIoControl(fileHandle, IOCTL_PROCOBSRV_GET_PROCINFO,
                    clientIndexPointer, Marshal.SizeOf(typeof(uint)),
                    clientInfoPointer, Marshal.SizeOf(typeof(ClientInfo)), ref returnedByteCount,
                    overlappedPointer))
                {
                    // 997 is ERROR_IO_PENDING: the request is pending and is completed below.
                    var submitError = Marshal.GetLastWin32Error();
                    if (submitError != 997)
                        throw new Exception("Failed to submit information request. Error: " +
                                            new Win32Exception(submitError).Message);
                }

                uint numberOfBytesTransferred = 0;
                // bWait true blocks until the request completes, whether DeviceIoControl finished
                // at once or returned pending.
                if (!GetOverlappedResult(fileHandle, overlappedPointer, ref numberOfBytesTransferred, true))
                {
                    throw new Exception("Failed to get overlapped result output. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                var index = 0;
                // Copies the driver's reply back into managed form; ProcInfo then holds
                // MAX_INFO_LENGTH records.
                clientInfo = (ClientInfo) Marshal.PtrToStructure(clientInfoPointer, typeof(ClientInfo));
                ProcessCallbackInfo processCallbackInfo = clientInfo.ProcInfo[index];

                var changes = new List<ProcessChange>();

                // Records are read in order until one has a zero parent or process id, or all five
                // are used. Example: if records 0 and 1 are filled and record 2 has hProcessId 0,
                // two changes result. If record 0 is empty, the event is still raised with an
                // empty list.
                while (processCallbackInfo.hParentId != 0 && processCallbackInfo.hProcessId != 0 &&
                       index < MAX_INFO_LENGTH)
                {
                    // Note that we're returned back a parent process, who both spawned and in many
                    // cases exited.  We're unaware now for "destroyed" events of what the process is
                    // other than the pid, thus the use of the cache.  On the creation of a process, we 
                    // have access to the session from the driver as only created processes could possibly
                    // belong to user profiles and be of consequence to the app, destroyed processes, rather,
                    // we've already updated our cache at creation time thus we simply expire the entry once
                    // accessed for a "delete" event, retrieving the session id from the cache as opposed to
                    // a system call to determine it.

                    var pid = (int) processCallbackInfo.hProcessId;

                    uint sessionId;

                    // Creation: the session is queried while the process exists and cached for the
                    // matching exit record.
                    if (processCallbackInfo.bCreate)
                    {
                        ProcessIdToSessionId((uint) pid, out sessionId);
                        _processSessionCache.Add(pid, (int) sessionId);
                    }
                    else
                    {
                        // Exit: the session cached at creation is preferred. The entry is removed
                        // afterwards in both branches, so a reused pid later starts with a fresh
                        // Add.
                        var cachedSessionId = _processSessionCache.Get(pid);
                        if (cachedSessionId.HasValue)
                        {
                            sessionId = (uint) cachedSessionId.Value;
                        }
                        else
                        {
                            ProcessIdToSessionId((uint) pid, out sessionId);
                            _logManager.WriteDebug(
                                $"unable to find session id, was not in cache, attempting to retrieve from closed process.  session id = {sessionId}");
                        }

                        _processSessionCache.Remove(pid);
                    }

                    // The text up to the first '\0' is used when that terminator lies past
                    // position 0; otherwise the whole 260-char array is passed on. Example: a name
                    // starting with '\0' becomes 260 null chars, which ToProcessShortName trims to
                    // an empty string.
                    var processNameLength = Array.IndexOf(processCallbackInfo.ProcessName, '\0');
                    var processNameString = ToProcessShortName(processNameLength > 0 &&
                                                               processNameLength <
                                                               processCallbackInfo.ProcessName.Length
                        ? new string(processCallbackInfo.ProcessName, 0, processNameLength)
                        : new string(processCallbackInfo.ProcessName));

                    // bCreate decides the change type: true means created, false means destroyed.
                    var changeType = processCallbackInfo.bCreate
                        ? ProcessChangeType.Created
                        : ProcessChangeType.Destroyed;

                    changes.Add(new ProcessChange
                    {
                        Id = pid,
                        SessionId = (int) sessionId,
                        Name = processNameString,
                        Type = changeType
                    });

                    index++;

                    // Keeps the read inside the five-element array; once index reaches 5, the loop
                    // condition ends the loop.
                    if (index < MAX_INFO_LENGTH)
                        processCallbackInfo = clientInfo.ProcInfo[index];
                }

                // Raised once per request, even with an empty list. An exception from a handler is
                // caught below and logged.
                RaiseProcessChangedEvent(new ProcessChangedEventArgs(changes));
            }
            catch (Exception ex)
            {
                _logManager.WriteError("ProcessMonitorManager.ActivityThreadDoWork exception");
                _logManager.WriteError(ex);
                // Not rethrown: on a plain worker thread that is an unhandled exception, which ends
                // the process under .NET Framework.
            }
            finally
            {
                _resetEvent.Set();

                if (fileHandle != IntPtr.Zero)
                    CloseHandle(fileHandle);
                if (overlappedEvent != IntPtr.Zero)
                    CloseHandle(overlappedEvent);
                if (clientInfoPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(clientInfoPointer);
                if (clientIndexPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(clientIndexPointer);
                if (overlappedPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(overlappedPointer);
            }
        }

        /// <summary>
        /// Returns the last backslash-separated segment with null chars trimmed from both ends.
        /// Example: \Windows\System32\cmd.exe gives cmd.exe, and a name without backslashes comes
        /// back unchanged apart from the trimming.
        /// </summary>
        private static string ToProcessShortName(string processName)
        {
            var split = processName.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
            return split[split.Length - 1].Trim('\0');
        }

        /// <summary>
        /// The flag is set first, then the stop event wakes the monitor thread and workers get up
        /// to 3 seconds. Only then is the client removed from the driver with the index from
        /// Listen. The removal request is sent even when no stop event exists.
        /// </summary>
        private void StopListening()
        {
            var handle = IntPtr.Zero;
            var clientIndexPointer = IntPtr.Zero;

            try
            {
                _logManager.WriteDebug("ProcessMonitorManager.StopListening start");

                // prevent new notifications from starting
                _stopMonitorThread = true;

                if (_stopMonitoringEvent != IntPtr.Zero)
                {
                    // set event kicks the monitor thread out of WaitForMultipleObjects as its waiting so it can exit
                    // as the the loop is checking exit flag that's already been set... it will exit.
                    _logManager.WriteDebug(
                        "ProcessMonitorManager.StopListening stopping the process notification thread");

                    SetEvent(_stopMonitoringEvent);

                    // wait up to 3 seconds for the increment reset event to 
                    // enter 0 state indicating that all running threads
                    // in this process are complete
                    _resetEvent.WaitAll(3000);

                    // Closed only after the wait. If workers are still running after 3 seconds,
                    // teardown goes on regardless.
                    CloseHandle(_stopMonitoringEvent);
                    _stopMonitoringEvent = IntPtr.Zero;
                }

                _logManager.WriteDebug("ProcessMonitorManager.StopListening GetDriveHandle");
                handle = GetDriverHandle();
                if (handle == IntPtr.Zero)
                {
                    throw new Exception("Failed to get driver handle. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                _logManager.WriteDebug("ProcessMonitorManager.StopListening DeviceIoControl");
                clientIndexPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));
                // The same client index ADD_CLIENT returned in Listen; this request has no output
                // buffer.
                Marshal.WriteInt32(clientIndexPointer, (int) _clientIndex);
                _logManager.WriteDebug($"ProcessMonitorManager.StopListening _clientIndex: {_clientIndex}");

                uint returnedByteCount = 0;
                if (!DeviceIoControl(handle, IOCTL_PROCOBSRV_REM_CLIENT,
                    clientIndexPointer, Marshal.SizeOf(typeof(uint)),
                    IntPtr.Zero, 0, ref returnedByteCount,
                    IntPtr.Zero))
                {
                    throw new Exception("Failed to remote client. Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }

                _logManager.WriteDebug("ProcessMonitorManager.StopListening end");
            }
            catch (Exception ex)
            {
                _logManager.WriteError("ProcessMonitorManager.StopListening exception");
                _logManager.WriteError(ex);
                throw;
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    CloseHandle(handle);
                if (clientIndexPointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(clientIndexPointer);
            }
        }

        /// <summary>
        /// Opens the device for read and write with overlapped I/O enabled, and fails rather than
        /// creating anything if it is absent. Callers own the handle and close it in their finally
        /// blocks.
        /// </summary>
        private IntPtr GetDriverHandle()
        {
            return CreateFile(DriverFile,
                FileAccess.GenericRead | FileAccess.GenericWrite,
                FileShare.Read | FileShare.Write,
                IntPtr.Zero,
                FileMode.OpenExisting,
                FileAttributes.Overlapped,
                IntPtr.Zero);
        }

        /// <summary>
        /// Packs the Windows IOCTL layout: device type from bit 16 up, access in bits 14 and 15,
        /// function in bits 2 to 13, method in bits 0 and 1.
        /// </summary>
        private static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
            return (DeviceType << 16) |
                   (Access << 14) |
                   (Function << 2) |
                   Method;
        }

        /// <summary>
        /// Pid-to-session map guarded by a lock on the instance, because several activity workers
        /// use it at once.
        /// </summary>
        private class ProcessSessionCache
        {
            public ProcessSessionCache()
            {
            }

            /// <summary>
            /// Overwrites any earlier session for the same pid. Example: Add(1234, 1) then
            /// Add(1234, 2) leaves 2.
            /// </summary>
            public void Add(int processId, int sessionId)
            {
                lock (this)
                {
                    if (_data.ContainsKey(processId))
                    {
                        _data.Remove(processId);
                    }

                    _data.Add(processId, sessionId);
                }
            }

            /// <summary>
            /// Does nothing for an unknown pid.
            /// </summary>
            public void Remove(int processId)
            {
                lock (this)
                {
                    if (_data.ContainsKey(processId))
                    {
                        _data.Remove(processId);
                    }
                }
            }

            /// <summary>
            /// Null when the pid was never added or was already removed; the caller then queries
            /// Windows directly.
            /// </summary>
            public int? Get(int processId)
            {
                lock (this)
                {
                    if (_data.ContainsKey(processId))
                    {
                        return _data[processId];
                    }
                }

                return null;
            }

            private readonly Dictionary<int, int> _data = new Dictionary<int, int>();
        }

        /// <summary>
        /// Sequential layout matching Win32 OVERLAPPED: two pointer-sized status fields, the 32-bit
        /// offset pair, then the event handle. Only hEvent is set here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class Overlapped
        {
            public IntPtr Internal;
            public IntPtr InternalHigh;
            public int Offset;
            public int OffsetHigh;
            public IntPtr hEvent;
        }

        /// <summary>
        /// A single Boolean. Under default struct marshaling bool becomes a 4-byte Win32 BOOL, so
        /// the buffer sent to the driver is 4 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ActivateInfo
        {
            public bool bActivate;
        }

        /// <summary>
        /// Shared request and reply layout: Listen fills EventName for ADD_CLIENT, and GET_PROCINFO
        /// fills ProcInfo. CharSet.Unicode makes each char two bytes wide.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientInfo
        {
            /// <summary>
            /// Not set by this class; the client index travels in separate 4-byte buffers.
            /// </summary>
            public uint index;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] EventName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_INFO_LENGTH)]
            public ProcessCallbackInfo[] ProcInfo;
        }

        /// <summary>
        /// One driver record: 64-bit ids, two length fields, two fixed 260-char name buffers, and
        /// bCreate marshaled as a 4-byte BOOL. Only hParentId, hProcessId, ProcessName and bCreate
        /// are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ProcessCallbackInfo
        {
            public ulong hParentId;
            public ulong hProcessId;
            public ulong ProcessNameLength;
            public ulong ParentNameLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PROC)]
            public char[] ProcessName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PROC)]
            public char[] ParentName;

            public bool bCreate;
        }
    }
}
