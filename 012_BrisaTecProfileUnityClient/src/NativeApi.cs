/*
 * Declares the Win32 calls and types used to ask Remote Desktop Services about a session, such as
 * the client name or address, and to map a process to its session.
 */
using System;
using System.Runtime.InteropServices;

internal static class NativeApi
{
    public enum WTS_INFO_CLASS : int
    {
        WTSClientName = 10,
        WTSClientAddress = 14,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTS_CLIENT_ADDRESS
    {
        public int AddressFamily;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] Address;
    }

    /// <summary>
    /// Zero selects the local server, and -1 selects the caller's own session.
    /// </summary>
    public static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
    public const int WTS_CURRENT_SESSION = -1;

    [DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode)]
    public static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId,
        NativeApi.WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

    /// <summary>
    /// Releases buffers that WTSQuerySessionInformation allocates and returns.
    /// </summary>
    [DllImport("wtsapi32.dll", ExactSpelling = true)]
    public static extern void WTSFreeMemory(IntPtr memory);
}
