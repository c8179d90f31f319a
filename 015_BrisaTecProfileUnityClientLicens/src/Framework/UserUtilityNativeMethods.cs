/*
 * P/Invoke declarations and helpers for Windows session and token queries. GetUsernameBySessionId
 * and GetUserInformationBySessionId query WTSQuerySessionInformation on the local server (handle
 * zero) for user and domain strings. They read each string as ANSI, free its buffer with
 * WTSFreeMemory, and fall back to fixed defaults when a query fails or returns an empty string.
 * IsRunningLocally compares the calling process's session with the active console session. Token,
 * SID-conversion and process-enumeration imports are declared alongside.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.License.Service.Framework 
{
    /// <summary>
    /// Contains PInvoke calls to retrieve information for users.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "This class is the equivalent for NativeMethods." )]
    public static class UserUtilityNativeMethods {

        /// <summary>
        /// Passing -1 as the session id makes WTS calls query the calling process's own session.
        /// </summary>
        public const int WTS_CURRENT_SESSION = -1;

        /// <summary>
        /// Contains values that indicate the type of session information to retrieve in a call to the <see cref="WTSQuerySessionInformation"/> function.
        /// </summary>
        public enum WtsInfoClass {
            /// <summary>
            /// Members are numbered from 0 in order and must match the native values, e.g.
            /// WTSSessionId is 4, WTSUserName is 5 and WTSDomainName is 7.
            /// </summary>
            WTSInitialProgram, WTSApplicationName, WTSWorkingDirectory, WTSOEMId, WTSSessionId,
            WTSUserName, WTSWinStationName, WTSDomainName, WTSConnectState, WTSClientBuildNumber,
            WTSClientName, WTSClientDirectory, WTSClientProductId, WTSClientHardwareId, WTSClientAddress,
            WTSClientDisplay, WTSClientProtocolType, WTSIdleTime, WTSLogonTime, WTSIncomingBytes,
            WTSOutgoingBytes, WTSIncomingFrames, WTSOutgoingFrames, WTSClientInfo, WTSSessionInfo
        }

        /// <summary>
        /// No CharSet is given, so marshaling is ANSI and the runtime binds the A variant. Its
        /// buffer therefore holds ANSI text, which matches PtrToStringAnsi below.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        static extern bool WTSQuerySessionInformation(
            nint hServer,
            int sessionId,
            WtsInfoClass wtsInfoClass,
            out nint ppBuffer,
            out uint pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        static extern void WTSFreeMemory(nint pointer);


        /// <summary>
        /// Maps a process id to the id of the session it runs in.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool ProcessIdToSessionId(
            uint dwProcessId,
            out uint pSessionId);

        /// <summary>
        /// Numbered from 0 in order, from WTSActive at 0 to WTSInit at 9, so the order must match
        /// the native values.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS {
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

        /// <summary>
        /// SetLastError is enabled, so a failure code can be read with Marshal.GetLastWin32Error
        /// after a false return.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSEnumerateProcesses(
            nint serverHandle,
            int reserved,
            int version,
            ref nint ppProcessInfo,
            ref int pCount);

        /// <summary>
        /// Overload that differs only by an int byte count. GetUserInformationBySessionId binds to
        /// this one, while the uint form serves the other helpers.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(
            nint hServer,
            int sessionId,
            WtsInfoClass wtsInfoClass,
            out nint ppBuffer,
            out int pBytesReturned);

        /// <summary>
        /// Gets the User name for the specified sessionId.
        /// </summary>
        /// <param name="sessionId">Session ID.</param>
        /// <param name="prependDomain"><c>true</c> to prepend the domain and a backslash to the user name.</param>
        /// <returns>A string representing the user name.</returns>
        [SuppressMessage( "Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "WTS enums." )]
        public static string GetUsernameBySessionId( int sessionId, bool prependDomain )
        {
            // Returned unchanged when the user-name query fails or yields an empty string.
            string username = "SYSTEM";
            var buffer = IntPtr.Zero;
            uint bytesReturned;
            var success = WTSQuerySessionInformation( IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out buffer, out bytesReturned );
            // An empty ANSI string is just its 1-byte terminator, so more than 1 byte means at
            // least one character, e.g. "bob" returns 4.
            if( success && bytesReturned > 1 ) {
                username = Marshal.PtrToStringAnsi( buffer );
                WTSFreeMemory( buffer );
                if( prependDomain ) {
                    success = WTSQuerySessionInformation( IntPtr.Zero, sessionId, WtsInfoClass.WTSDomainName, out buffer, out bytesReturned );
                    if( success && bytesReturned > 1 ) {
                        username = Marshal.PtrToStringAnsi( buffer ) + @"\" + username;
                        WTSFreeMemory( buffer );
                    }
                }
            }
            return username;
        }

        [DllImport("Kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        internal static bool IsRunningLocally() {
            var sessionIdPtr = IntPtr.Zero;
            var bytesReturned = new uint();
            int localSessionId;
            // The native call returns 0xFFFFFFFF, read here as -1, when no session is attached to
            // the console, so the comparison below is then false.
            var activeConsoleSessionId = WTSGetActiveConsoleSessionId();
            try {
                // The return value is not checked. The buffer is read directly as a 4-byte session
                // id.
                WTSQuerySessionInformation( IntPtr.Zero, WTS_CURRENT_SESSION, WtsInfoClass.WTSSessionId,
                    out sessionIdPtr, out bytesReturned );
                localSessionId = Marshal.ReadInt32( sessionIdPtr );
            } catch {
                // Windows XP doesn't support this call so assume mode is local
                return true;
            } finally {
                // The finally block runs before either return, so the buffer is released after
                // both the read and the failed call.
                WTSFreeMemory( sessionIdPtr );
            }

            // True when the process runs in the console session, e.g. 1 and 1. A remote session
            // such as 2 against console 1 gives false.
            return activeConsoleSessionId == localSessionId;
        }

        /// <summary>
        /// Gets the user name and domain for the specified session.
        /// </summary>
        public static void GetUserInformationBySessionId(
            int sessionId,        
            out string userName,
            out string domainName) {

            // Each default stays in place separately if its own query fails or returns only a
            // terminator.
            domainName = "Unknown";
            userName = "Unknown";
            nint buffer;
            int strLen;
            // The domain is queried before the user. Both use the same greater-than-1 test for a
            // non-empty string.
            if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSDomainName, out buffer, out strLen) && strLen > 1) {
                domainName = Marshal.PtrToStringAnsi(buffer);
                WTSFreeMemory(buffer);
            }

            if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out buffer, out strLen) && strLen > 1) {
                userName = Marshal.PtrToStringAnsi(buffer);
                WTSFreeMemory(buffer);
            }
        }

        /// <summary>
        /// Public overload with uint lengths. With a zero-length buffer it can be used first to
        /// learn the required size through ReturnLength.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [SuppressMessage( "Microsoft.Performance", "CA1838:AvoidStringBuildersForPInvokeStringArguments", Justification = "Required signature for use with P/Invoke" )]
        public static extern bool GetTokenInformation(
            nint TokenHandle,
            TOKEN_INFORMATION_CLASS TokenInformationClass,
            nint TokenInformation,
            uint TokenInformationLength,
            out uint ReturnLength);

        /// <summary>
        /// Opens the token of a process handle. The DesiredAccess bits limit which queries the
        /// token handle allows.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(nint ProcessHandle, uint DesiredAccess, out nint TokenHandle);

        /// <summary>
        /// Numbering starts at 1, so TokenUser is 1, TokenGroups 2 and TokenSessionId 12, matching
        /// the native class values.
        /// </summary>
        public enum TOKEN_INFORMATION_CLASS {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
            TokenGroupsAndPrivileges,
            TokenSessionReference,
            TokenSandBoxInert,
            TokenAuditPolicy,
            TokenOrigin
        }

        /// <summary>
        /// Sequential layout of a pointer followed by an int, so the struct size depends on pointer
        /// width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SID_AND_ATTRIBUTES {
            public nint Sid;
            public Int32 Attributes;
        }

        /// <summary>
        /// A TokenUser query fills a buffer that begins with this struct. Its Sid field points into
        /// that same buffer.
        /// </summary>
        public struct TOKEN_USER {
            public SID_AND_ATTRIBUTES User;
        }

        /// <summary>
        /// The string produced through ptrSid is allocated by the system and has to be released
        /// with LocalFree.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        [SuppressMessage( "Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", MessageId = "2", Justification = "Windows specific code. Not portable." )]
        [SuppressMessage( "Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "Designed for P/Invoke" )]
        [SuppressMessage( "Microsoft.Interoperability", "CA1400:PInvokeEntryPointsShouldExist", Justification = "Verify call exists." )]
        static extern bool ConvertSidToStringSid(
            nint pSID, out nint ptrSid);

        /// <summary>
        /// Frees memory returned by calls such as ConvertSidToStringSid.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern nint LocalFree(nint hMem);

        /// <summary>
        /// Private overload with int lengths, separate from the public uint form above.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool GetTokenInformation(
            nint TokenHandle,
            TOKEN_INFORMATION_CLASS TokenInformationClass,
            nint TokenInformation,
            int TokenInformationLength,
            out int ReturnLength);
    }

}
