using System;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    /// <summary>
    /// Starts a program inside a user's session from the service (session 0), with that user's
    /// token and environment.
    /// </summary>
    internal static class ProcessUtil
    {
        /// <summary>
        /// Set by the service while it runs; null means nothing is logged.
        /// </summary>
        internal static ILogManager Logger { get; set; }

        internal static class ProcessAsUser
        {
            /// <summary>
            /// Win32 values passed straight to the native calls below; they must keep the values
            /// the Windows headers give these names.
            /// </summary>
            private const uint MAXIMUM_ALLOWED = 0x02000000;
            private const int SecurityImpersonation = 2;
            private const int TokenPrimary = 1;
            private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
            private const uint CREATE_NEW_CONSOLE = 0x00000010;

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct STARTUPINFO
            {
                public int cb;
                public string lpReserved;
                public string lpDesktop;
                public string lpTitle;
                public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
                public short wShowWindow, cbReserved2;
                public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct PROCESS_INFORMATION
            {
                public IntPtr hProcess;
                public IntPtr hThread;
                public int dwProcessId;
                public int dwThreadId;
            }

            [DllImport("wtsapi32.dll", SetLastError = true)]
            private static extern bool WTSQueryUserToken(int sessionId, out IntPtr token);

            [DllImport("advapi32.dll", SetLastError = true)]
            private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
                int impersonationLevel, int tokenType, out IntPtr newToken);

            [DllImport("userenv.dll", SetLastError = true)]
            private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

            [DllImport("userenv.dll", SetLastError = true)]
            private static extern bool DestroyEnvironmentBlock(IntPtr environment);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
                IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
                IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo,
                out PROCESS_INFORMATION processInformation);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool CloseHandle(IntPtr handle);

            /// <summary>
            /// Launches the command line on the session's interactive desktop and returns at once;
            /// false (and a log line) when the session has no user token or the start fails.
            /// </summary>
            internal static bool Launch(string cmdLine, int sessionId)
            {
                Logger?.WriteDebug("ProcessUtil.ProcessAsUser.Launch -> session {0}: {1}", sessionId, cmdLine);
                IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, environment = IntPtr.Zero;
                try
                {
                    // Fails when the session has no logged-on user or the caller lacks the
                    // privilege the call requires; the error code is logged.
                    if (!WTSQueryUserToken(sessionId, out userToken))
                    {
                        Logger?.WriteError("ProcessUtil.ProcessAsUser.Launch -> WTSQueryUserToken failed for session {0}, error {1}", sessionId, Marshal.GetLastWin32Error());
                        return false;
                    }

                    // CreateProcessAsUser gets this primary duplicate. Both this token and the
                    // queried one are closed in the finally block.
                    if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primaryToken))
                    {
                        Logger?.WriteError("ProcessUtil.ProcessAsUser.Launch -> DuplicateTokenEx failed, error {0}", Marshal.GetLastWin32Error());
                        return false;
                    }

                    // A failed environment block is not fatal. With Zero, the new process inherits
                    // the calling service's environment instead of the user's.
                    if (!CreateEnvironmentBlock(out environment, primaryToken, false))
                        environment = IntPtr.Zero;

                    // cb must hold the struct size for the call to accept it. winsta0\default is
                    // the interactive desktop, so the program shows on the user's screen.
                    var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                    // CREATE_UNICODE_ENVIRONMENT must match the Unicode block
                    // CreateEnvironmentBlock builds.
                    if (!CreateProcessAsUser(primaryToken, null, cmdLine, IntPtr.Zero, IntPtr.Zero, false,
                        CREATE_UNICODE_ENVIRONMENT | CREATE_NEW_CONSOLE, environment, null, ref startupInfo, out var processInformation))
                    {
                        Logger?.WriteError("ProcessUtil.ProcessAsUser.Launch -> CreateProcessAsUser failed, error {0}: {1}", Marshal.GetLastWin32Error(), cmdLine);
                        return false;
                    }

                    Logger?.WriteInfo("ProcessUtil.ProcessAsUser.Launch -> started process {0} in session {1}", processInformation.dwProcessId, sessionId);
                    // The handles are closed, not waited on. The process keeps running and Launch
                    // returns at once.
                    CloseHandle(processInformation.hThread);
                    CloseHandle(processInformation.hProcess);
                    return true;
                }
                finally
                {
                    // Runs on every return path. Each resource is released only if it was
                    // obtained, in reverse order of acquisition.
                    if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                    if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                    if (userToken != IntPtr.Zero) CloseHandle(userToken);
                }
            }
        }
    }
}
