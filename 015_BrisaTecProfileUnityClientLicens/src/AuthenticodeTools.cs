/*
 * Checks a file's Authenticode signature through the Windows WinVerifyTrust API and reports
 * whether it is trusted. IsTrusted calls the private wrapper, which marshals the file info, action
 * GUID and trust data into unmanaged memory, makes the call and logs the code. The static Result
 * field is shared state: a time-stamp failure sets it and only ClearResult resets it, so callers
 * should clear it before a check.
 */
using System;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal static class AuthenticodeTools
    {
        public static IgnoredWinVerifyTrustResults Result;

        [DllImport("Wintrust.dll", EntryPoint = "WinVerifyTrust")]
        private static extern uint WinVerifyTrust(
            [In] IntPtr hWnd,
            [In] IntPtr pgActionID,
            [In] IntPtr pWinTrustData);

        private static uint WinVerifyTrust(string fileName, BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager log = null)
        {
            var wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;

            // The three using blocks keep the file info and both unmanaged buffers alive until
            // WinVerifyTrust returns, then release them in reverse order.
            using (var wintrust_file_info = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (var guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (var wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                var wintrust_data = new WINTRUST_DATA(wintrust_file_info);

                var pGuid = (IntPtr) guidPtr;
                var pWvtData = (IntPtr) wvtDataPtr;

                Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
                Marshal.StructureToPtr(wintrust_data, pWvtData, true);

                result = WinVerifyTrust(IntPtr.Zero, pGuid, pWvtData);
            }

            if (log != null)
            {
                if (result == 0)
                {
                    log.WriteInfo(string.Format("Result of WinVerifyTrust: {0} (success)", result));
                }
                else
                {
                    log.WriteInfo(string.Format("Result of WinVerifyTrust: {0} (error, hex={1:X8})", result, result));
                }
            }

            // Only the time-stamp error is recorded in Result; any other nonzero code leaves it as
            // it was.
            if (result == 0x80096005)
                Result = IgnoredWinVerifyTrustResults.TRUST_E_TIME_STAMP;

            return result;
        }

        public static bool IsTrusted(string fileName, BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager log = null)
        {
            // Any nonzero code, including the time-stamp error, counts as untrusted.
            return WinVerifyTrust(fileName, log) == 0;
        }

        public static void ClearResult()
        {
            Result = IgnoredWinVerifyTrustResults.NONE;
        }
    }
}
