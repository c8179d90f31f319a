/*
 * Counts how many Terminal Services sessions on the local machine belong to the user running this
 * process. It opens the local WTS server, enumerates its sessions, and queries each session's user
 * and domain name. Both names are compared case-insensitively with Environment.UserName and
 * Environment.UserDomainName. Every native buffer and the server handle are released in finally
 * blocks. Any exception during the enumeration makes the method return 1 instead of the count.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.FolderRedirection
{
    internal class SessionCounter
    {
        /// <summary>
        /// Sequential layout must match the native session record, because records are read by
        /// stepping a raw pointer through the enumerated array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionID;

            [MarshalAs(UnmanagedType.LPStr)]
            public String pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        /// <summary>
        /// Members take implicit values from 0 upward, which must line up with the native
        /// info-class numbering; reordering them would query different data.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// Implicit values from 0 must match the native connect-state numbering.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        [DllImport("wtsapi32.dll", EntryPoint = "WTSOpenServer")]
        static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);
        
        [DllImport("wtsapi32.dll", EntryPoint = "WTSCloseServer")]
        static extern void WTSCloseServer(IntPtr hServer);
        
        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateSessions")]
        static extern int WTSEnumerateSessions(
          IntPtr hServer,
          [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
          [MarshalAs(UnmanagedType.U4)] Int32 Version,
          ref IntPtr ppSessionInfo,
          [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);
        
        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
        static extern void WTSFreeMemory(IntPtr pMemory);
 
        [DllImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
        static extern bool WTSQuerySessionInformation(
          IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        static extern Int32 GetLastError();

        /// <summary>
        /// Counts the current user's sessions
        /// </summary>
        /// <returns>Count of the current user's sessions</returns>
        public static int CountCurrentUserLogins(ILogManager logManager = null)
        {
            logManager?.WriteDebug("   Start SessionCounter.CountCurrentUserLogins");

            IntPtr serverHandle = IntPtr.Zero;
            IntPtr sessionInfoPtr = IntPtr.Zero;
            // Identity of the calling process, captured once and compared against every enumerated
            // session.
            string userName = Environment.UserName;
            string domainName = Environment.UserDomainName;
            int userSessionCount = 0;

            try
            {
                // Opening the server by the local machine name targets the sessions on this host.
                serverHandle = WTSOpenServer(Environment.MachineName);

                if (serverHandle == IntPtr.Zero)
                {
                    throw new Win32Exception(GetLastError(), "error calling WTSOpenServer");
                }

                Int32 sessionCount = 0;

                // Reserved must be 0 and Version 1. A zero return means failure; on success
                // sessionInfoPtr holds an array of sessionCount records.
                if (WTSEnumerateSessions(serverHandle, 0, 1, ref sessionInfoPtr, ref sessionCount) == 0)
                {
                    throw new Win32Exception(GetLastError(), "error calling WTSEnumerateSessions");
                }

                IntPtr currentSession = sessionInfoPtr;
                // Stride between records. On 64-bit it is 24 bytes (int, padding, pointer, enum,
                // padding), so the third record starts at offset 48; on 32-bit it is 12.
                int dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));

                uint bytes_returned = 0;

                for (var i = 0; i < sessionCount; i++)
                {
                    WTS_SESSION_INFO sessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure(currentSession, typeof(WTS_SESSION_INFO));
                    currentSession += dataSize;

                    IntPtr userBuffer = IntPtr.Zero;
                    IntPtr domainBuffer = IntPtr.Zero;
                    
                    try
                    {
                        // Return values are not checked. A name that decodes as null
                        // (PtrToStringAnsi of a zero pointer) makes Equals return false, so that
                        // session is simply not counted.
                        WTSQuerySessionInformation(serverHandle, sessionInfo.SessionID, WTS_INFO_CLASS.WTSUserName, out userBuffer, out bytes_returned);
                        WTSQuerySessionInformation(serverHandle, sessionInfo.SessionID, WTS_INFO_CLASS.WTSDomainName, out domainBuffer, out bytes_returned);

                        string sessionDomainName = Marshal.PtrToStringAnsi(domainBuffer);
                        string sessionUserName = Marshal.PtrToStringAnsi(userBuffer);

                        logManager?.WriteDebug($"{sessionInfo.SessionID} {sessionDomainName} {sessionUserName}");
                        
                        if (domainName.Equals(sessionDomainName, StringComparison.InvariantCultureIgnoreCase) && userName.Equals(sessionUserName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userSessionCount++;
                        }
                    }
                    finally
                    {
                        // Per-session buffers are freed in this inner finally so that an exception
                        // part-way through the loop still releases them.
                        if (domainBuffer != IntPtr.Zero)
                        {
                            WTSFreeMemory(domainBuffer);
                        }

                        if (userBuffer != IntPtr.Zero)
                        {
                            WTSFreeMemory(userBuffer);
                        }
                    }
                }
            }
            catch
            {
                // Any failure, whether in a native call or in marshalling, yields 1 rather than an
                // exception, and the closing debug line is not written.
                return 1;
            }
            finally
            {
                // PtrToStructure has already copied the station name into a managed string, so
                // freeing the native array after the loop loses nothing.
                if (sessionInfoPtr != IntPtr.Zero)
                {
                    WTSFreeMemory(sessionInfoPtr);
                }

                if (serverHandle != IntPtr.Zero)
                {
                    WTSCloseServer(serverHandle);
                }
            }

            logManager?.WriteDebug("   End SessionCounter.CountCurrentUserLogins");
            
            return userSessionCount;
        }
    }
}
