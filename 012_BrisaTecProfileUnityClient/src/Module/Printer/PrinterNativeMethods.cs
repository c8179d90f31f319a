using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    /// <summary>
    /// The spooler (winspool) and network (mpr) calls the printer module makes.
    /// </summary>
    internal static class PrinterNativeMethods
    {
        /// <summary>
        /// CharSet.Auto binds the Unicode entry points on Windows NT.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EnumPrinters(PrinterEnumFlags flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetDefaultPrinter(StringBuilder pszBuffer, ref int size);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "SetDefaultPrinter")]
        private static extern bool SetDefaultPrinterNative(string name);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "AddPrinterConnection")]
        private static extern bool AddPrinterConnectionNative(string name);

        [DllImport("mpr.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "WNetGetConnection")]
        private static extern int WNetGetConnectionNative(string localName, StringBuilder remoteName, ref int length);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, string lParam, uint flags, uint timeout, out IntPtr result);

        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        private const uint WM_SETTINGCHANGE = 0x001A;

        /// <summary>
        /// The printers of the given kind, level 2 (name, server, share, port, driver, ...).
        /// </summary>
        public static PRINTER_INFO_2[] EnumPrinters(PrinterEnumFlags flags, ILogManager logManager)
        {
            uint needed = 0, returned = 0;
            // The first call only reports the buffer size.
            EnumPrinters(flags, null, 2, IntPtr.Zero, 0, ref needed, ref returned);
            if (needed == 0)
            {
                return new PRINTER_INFO_2[0];
            }

            var buffer = Marshal.AllocHGlobal((int)needed);
            try
            {
                if (!EnumPrinters(flags, null, 2, buffer, needed, ref needed, ref returned))
                {
                    var error = new Win32Exception(Marshal.GetLastWin32Error());
                    logManager.WriteWarning("EnumPrinters failed: " + error.Message);
                    return new PRINTER_INFO_2[0];
                }

                // returned is the count set by the second call. The structures lie back to back at
                // the start of the buffer.
                var result = new PRINTER_INFO_2[returned];
                var size = Marshal.SizeOf(typeof(PRINTER_INFO_2));
                for (var i = 0; i < returned; i++)
                {
                    // PtrToStructure copies the strings out, so the result stays valid after the
                    // buffer is freed below.
                    result[i] = (PRINTER_INFO_2)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(PRINTER_INFO_2));
                }
                return result;
            }
            finally
            {
                // Freed on every path, including the failure return.
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static string GetDefaultPrinter()
        {
            var size = 0;
            // The size is in characters, with the terminator. It stays 0 when the user has no
            // default printer.
            GetDefaultPrinter(null, ref size);
            if (size == 0)
            {
                return null;
            }

            // The capacity is the character count just reported. If the default changes between
            // the two calls, the second call can fail and null is returned.
            var name = new StringBuilder(size);
            return GetDefaultPrinter(name, ref size) ? name.ToString() : null;
        }

        /// <summary>
        /// Makes the printer the user's default; with notify, running programs are told that the
        /// setting changed.
        /// </summary>
        public static bool SetDefaultPrinter(string printer, bool notify)
        {
            var result = SetDefaultPrinterNative(printer);
            if (result && notify)
            {
                // "windows" is the section the broadcast names. Flag 2 is SMTO_ABORTIFHUNG, so a
                // hung window costs at most 1000 ms. The broadcast's result is ignored, and the
                // return value reflects SetDefaultPrinter alone.
                SendMessageTimeout(HWND_BROADCAST, WM_SETTINGCHANGE, IntPtr.Zero, "windows", 2, 1000, out _);
            }
            return result;
        }

        public static bool AddPrinterConnection(string printer)
        {
            return AddPrinterConnectionNative(printer);
        }

        /// <summary>
        /// Returns a Win32 error code, 0 on success. The length is in characters.
        /// </summary>
        public static int WNetGetConnection(string localName, StringBuilder remoteName, ref int length)
        {
            return WNetGetConnectionNative(localName, remoteName, ref length);
        }
    }
}
