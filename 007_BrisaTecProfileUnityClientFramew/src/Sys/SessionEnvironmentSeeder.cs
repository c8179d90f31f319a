/*
 * Fills CLIENTNAME and SESSIONNAME in the current process environment from Remote Desktop Services
 * session data, unless the process or user level already defines them. Seed calls SeedVariable for
 * each name, SeedVariable reads the value through QuerySessionValue and the wtsapi32 declarations,
 * and each variable adds one status entry to the joined report. Failures are returned as report
 * text, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    /// <summary>Seeds per-session client variables into the .NET process environment when empty.</summary>
    public static class SessionEnvironmentSeeder
    {
        public static string Seed()
        {
            try
            {
                // Session 0 hosts services and has no client, so nothing is queried there.
                if (Process.GetCurrentProcess().SessionId == 0)
                    return "session 0, not seeded";

                List<string> results = new List<string>();
                SeedVariable("CLIENTNAME", WtsApiHelper.WTS_INFO_CLASS.WTSClientName, results);
                SeedVariable("SESSIONNAME", WtsApiHelper.WTS_INFO_CLASS.WTSWinStationName, results);
                return string.Join("; ", results);
            }
            catch (Exception ex)
            {
                // Any failure, including interop errors, becomes a message instead of propagating.
                return "SessionEnvironmentSeeder failed: " + ex.GetType().Name + " " + ex.Message;
            }
        }

        private static void SeedVariable(string name, WtsApiHelper.WTS_INFO_CLASS infoClass, List<string> results)
        {
            // A value at either the process or the user level counts as set and is kept.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process))
                || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.User)))
            {
                results.Add(name + " (already set)");
                return;
            }

            string value = QuerySessionValue(infoClass);
            if (string.IsNullOrEmpty(value))
            {
                results.Add(name + " (no session value)");
                return;
            }

            // Only the process environment changes and nothing is persisted, but child processes
            // started afterwards inherit the value.
            Environment.SetEnvironmentVariable(name, value, EnvironmentVariableTarget.Process);
            results.Add(name + "=" + value + " (seeded)");
        }

        private static string QuerySessionValue(WtsApiHelper.WTS_INFO_CLASS infoClass)
        {
            IntPtr buffer = IntPtr.Zero;
            try
            {
                // A failed call and a null buffer both yield null, which the caller reports as no
                // session value.
                if (!WtsApiHelper.WTSQuerySessionInformation(
                        WtsApiHelper.WTS_CURRENT_SERVER_HANDLE,
                        WtsApiHelper.WTS_CURRENT_SESSION,
                        infoClass,
                        out buffer,
                        out _)
                    || buffer == IntPtr.Zero)
                {
                    return null;
                }

                // Copies the null-terminated UTF-16 text into a managed string before the finally
                // block frees the native buffer.
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    WtsApiHelper.WTSFreeMemory(buffer);
            }
        }

        private static class WtsApiHelper
        {
            /// <summary>
            /// Together with the zero server handle, -1 selects the calling process's session on
            /// the local server.
            /// </summary>
            public const int WTS_CURRENT_SESSION = -1;
            public static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

            /// <summary>
            /// The members are passed to native code as integers, so their order must match the
            /// native numbering; for example, WTSClientName is 10.
            /// </summary>
            public enum WTS_INFO_CLASS
            {
                WTSInitialProgram = 0,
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
                WTSClientProtocolType,
            }

            /// <summary>
            /// The Unicode charset binds the wide-character entry point, which matches the
            /// PtrToStringUni read.
            /// </summary>
            [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode)]
            public static extern bool WTSQuerySessionInformation(
                IntPtr hServer,
                int sessionId,
                WTS_INFO_CLASS wtsInfoClass,
                out IntPtr ppBuffer,
                out uint pBytesReturned);

            [DllImport("wtsapi32.dll")]
            public static extern void WTSFreeMemory(IntPtr pMemory);
        }
    }
}
