using System;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    /// <summary>Counts the signed-in (active or disconnected) user sessions on this machine, through wtsapi32.</summary>
    public class SessionCounter : ISessionCounter
    {
        /// <summary>
        /// The members follow the native WTS_CONNECTSTATE_CLASS order, so each member's number
        /// matches the native value. Don't reorder or insert members.
        /// </summary>
        private enum WtsConnectState
        {
            Active,
            Connected,
            ConnectQuery,
            Shadow,
            Disconnected,
            Idle,
            Listen,
            Reset,
            Down,
            Init
        }

        /// <summary>
        /// The layout must match WTS_SESSION_INFO field by field, because the returned array is
        /// walked in steps of this struct's size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WtsSessionInfo
        {
            public int SessionId;
            [MarshalAs(UnmanagedType.LPStr)]
            public string WinStationName;
            public WtsConnectState State;
        }

        /// <summary>
        /// No CharSet is given, so the ANSI entry point is bound. That is why the station name is
        /// marshalled as LPStr.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateSessions(IntPtr server, int reserved, int version, out IntPtr sessionInfo, out int count);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        public int SessionCount()
        {
            // IntPtr.Zero means the local server. Reserved must be 0 and version must be 1.
            if (!WTSEnumerateSessions(IntPtr.Zero, 0, 1, out var sessionInfo, out var count))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                var sessions = 0;
                var size = Marshal.SizeOf(typeof(WtsSessionInfo));
                for (var i = 0; i < count; i++)
                {
                    // Each element starts size bytes after the previous one. ToInt64 keeps the
                    // address arithmetic from overflowing with 64-bit pointers.
                    var info = (WtsSessionInfo)Marshal.PtrToStructure(new IntPtr(sessionInfo.ToInt64() + i * size), typeof(WtsSessionInfo));
                    // Session 0 is the services' session, never a user's.
                    if (info.SessionId != 0 && (info.State == WtsConnectState.Active || info.State == WtsConnectState.Disconnected))
                        sessions++;
                }
                return sessions;
            }
            finally
            {
                // The array is allocated by wtsapi32, so it has to be freed with WTSFreeMemory,
                // even when reading an element throws.
                WTSFreeMemory(sessionInfo);
            }
        }
    }
}
