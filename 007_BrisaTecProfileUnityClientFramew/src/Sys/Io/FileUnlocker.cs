using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    /// <summary>
    /// Finds the processes holding files open with Windows' Restart Manager (rstrtmgr.dll) and
    /// ends them so the files can be replaced.
    /// </summary>
    public class FileUnlocker : IFileUnlocker
    {
        /// <summary>
        /// Win32 ERROR_MORE_DATA. RmGetList returns it when the array passed in is too small, and
        /// sets needed to the entries required.
        /// </summary>
        private const int ErrorMoreData = 234;
        private const int KillWaitMs = 5000;

        [StructLayout(LayoutKind.Sequential)]
        private struct RmUniqueProcess
        {
            public int ProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Field order and the 256 and 64 character sizes must match the native Restart Manager
        /// process record. Unicode makes the ByValTStr fields UTF-16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RmProcessInfo
        {
            public RmUniqueProcess Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string AppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TsSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool Restartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint sessionHandle, int flags, StringBuilder sessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint sessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint sessionHandle, uint fileCount, string[] fileNames, uint applicationCount, RmUniqueProcess[] applications, uint serviceCount, string[] serviceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint sessionHandle, out uint needed, ref uint count, [In, Out] RmProcessInfo[] processInfo, ref uint rebootReasons);

        private readonly IProcessTerminator _processTerminator = new ProcessTerminator();

        public void UnlockFiles(List<string> files, ILogManager optionalLogManager, bool killEmAll)
        {
            UnlockFiles(files, optionalLogManager, killEmAll, false);
        }

        /// <summary>
        /// Ends the processes locking the files: all of them with killEmAll, otherwise only those
        /// in this process's own session (the user's programs, not services).
        /// </summary>
        public void UnlockFiles(List<string> files, ILogManager optionalLogManager, bool killEmAll, bool enableDiagnostics)
        {
            var sessionId = Process.GetCurrentProcess().SessionId;
            foreach (var process in WhoIsLocking(files))
            {
                if (enableDiagnostics)
                    optionalLogManager?.WriteDebug("locked by " + process.ProcessName + " pid " + process.Id + " session " + process.SessionId);
                // Without killEmAll, processes in other sessions are left running. Services in
                // session 0 and other users' programs are in such sessions.
                if (!killEmAll && process.SessionId != sessionId)
                    continue;
                optionalLogManager?.WriteDebug("ending " + process.ProcessName + " pid " + process.Id + " to unlock files");
                // Kill runs only when TryTaskKill reports failure.
                if (!_processTerminator.TryTaskKill(process.Id, false, optionalLogManager))
                    _processTerminator.Kill(process);
                // Gives the process up to 5 s to exit and release its handles before the caller
                // touches the files. Whether it exited is not checked.
                _processTerminator.WaitForExit(process, KillWaitMs);
            }
        }

        public List<Process> WhoIsLocking(IEnumerable<string> files)
        {
            // The session key buffer must hold 32 characters plus the terminating null.
            var key = new StringBuilder(33);
            var result = RmStartSession(out var handle, 0, key);
            if (result != 0)
                throw new Win32Exception(result, "RmStartSession failed");
            try
            {
                var fileNames = files.ToArray();
                result = RmRegisterResources(handle, (uint)fileNames.Length, fileNames, 0, null, 0, null);
                if (result != 0)
                    throw new Win32Exception(result, "RmRegisterResources failed");
                uint count = 0;
                uint rebootReasons = 0;
                RmProcessInfo[] infos = null;
                // The first call passes a null array with count 0 to learn the size. The loop
                // repeats because the list can grow between calls.
                while ((result = RmGetList(handle, out var needed, ref count, infos, ref rebootReasons)) == ErrorMoreData)
                {
                    infos = new RmProcessInfo[needed];
                    count = needed;
                }
                if (result != 0)
                    throw new Win32Exception(result, "RmGetList failed");
                var processes = new List<Process>();
                // After the last successful call, count holds the entries actually filled. When no
                // process holds the files, count is 0 and infos may still be null.
                for (var i = 0; i < count; i++)
                {
                    try
                    {
                        // GetProcessById throws ArgumentException when the process has already
                        // exited.
                        processes.Add(Process.GetProcessById(infos[i].Process.ProcessId));
                    }
                    catch (ArgumentException)
                    {
                        // gone since the list was made
                    }
                }
                return processes;
            }
            finally
            {
                // The session is ended even when registering or listing throws.
                RmEndSession(handle);
            }
        }
    }
}
