/*
 * Mirrors the Win32 PRINTER_INFO_2 record for platform invoke. Because the layout is sequential,
 * the fields must keep this order and these types to match native memory. The string fields
 * marshal as LPTStr pointers. pDevMode and pSecurityDescriptor are kept as raw IntPtr values that
 * are not marshaled. The trailing uint fields correspond to native DWORDs.
 */
using System;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    /// <summary>
    /// CharSet.Auto selects Unicode marshaling on NT-based Windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct PRINTER_INFO_2
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pServerName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPrinterName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pShareName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPortName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDriverName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pLocation;
        /// <summary>
        /// A raw pointer to a DEVMODE block. It is not converted, so any reading of it must be done
        /// by hand.
        /// </summary>
        public IntPtr pDevMode;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pSepFile;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pPrintProcessor;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pDatatype;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pParameters;
        /// <summary>
        /// A raw pointer to a security descriptor, passed through unchanged.
        /// </summary>
        public IntPtr pSecurityDescriptor;
        public uint Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        public uint Status;
        public uint cJobs;
        public uint AveragePPM;
    }
}
