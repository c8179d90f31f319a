/*
 * Wraps the Windows print spooler API in winspool.drv to list and install printers, drivers,
 * monitors, ports and print processors, and reads one registry value for a processor's driver
 * file. The enumerators share a two-call pattern. A first call with no buffer learns the byte
 * count, a second call fills a block from Marshal.AllocHGlobal, and the method walks that block
 * one struct at a time with Marshal.PtrToStructure. Several install and remove helpers return 0 or
 * a Win32 error code instead of throwing. EnumPrinters, GetMonitors, GetPorts, GetDrivers,
 * UninstallPrinter, GetProcessorDirectory and AddDriver throw Win32Exception instead. Port changes
 * go through a ",XcvMonitor" handle from OpenPrinter and the XcvData call, and each method that
 * opens a handle closes it before returning normally.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Module.PrinterInstall
{
    /// <summary>
    /// All members are static, so the class holds no per-instance state; the only mutable shared
    /// state is the two environment name strings.
    /// </summary>
    internal class PrinterUtil
    {
        #region Win32 Stuff for printers

        /// <summary>
        /// Bit flags passed straight to EnumPrinters that combine with |; for example,
        /// PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS is 0x6. PRINTER_ENUM_CONNECTIONS and
        /// PRINTER_ENUM_FAVORITE share the value 0x4, so both name the same bit.
        /// </summary>
        [Flags]
        public enum PrinterEnumFlags
        {
            PRINTER_ENUM_DEFAULT = 0x00000001,
            PRINTER_ENUM_LOCAL = 0x00000002,
            PRINTER_ENUM_CONNECTIONS = 0x00000004,
            PRINTER_ENUM_FAVORITE = 0x00000004,
            PRINTER_ENUM_NAME = 0x00000008,
            PRINTER_ENUM_REMOTE = 0x00000010,
            PRINTER_ENUM_SHARED = 0x00000020,
            PRINTER_ENUM_NETWORK = 0x00000040,

            PRINTER_ENUM_EXPAND = 0x00004000,
            PRINTER_ENUM_CONTAINER = 0x00008000,

            /// <summary>
            /// 0x00ff0000 is exactly the OR of ICON1 through ICON8 below, so flags &amp;
            /// PRINTER_ENUM_ICONMASK isolates the icon bits.
            /// </summary>
            PRINTER_ENUM_ICONMASK = 0x00ff0000,
            PRINTER_ENUM_ICON1 = 0x00010000,
            PRINTER_ENUM_ICON2 = 0x00020000,
            PRINTER_ENUM_ICON3 = 0x00040000,
            PRINTER_ENUM_ICON4 = 0x00080000,
            PRINTER_ENUM_ICON5 = 0x00100000,
            PRINTER_ENUM_ICON6 = 0x00200000,
            PRINTER_ENUM_ICON7 = 0x00400000,
            PRINTER_ENUM_ICON8 = 0x00800000,
            PRINTER_ENUM_HIDE = 0x01000000,
            PRINTER_ENUM_CATEGORY_ALL = 0x02000000,
            PRINTER_ENUM_CATEGORY_3D = 0x04000000
        }

        /// <summary>
        /// The error each enumerator expects from its sizing call; any other error skips the fill
        /// call and goes to the failure path.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// This private overload is only reached through the public EnumPrinters(PrinterEnumFlags,
        /// out IntPtr) wrapper below, which has a different parameter list.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool EnumPrinters(
            PrinterEnumFlags Flags, string Name, uint Level,
            IntPtr pPrinterEnum, uint cbBuf, ref uint pcbNeeded,
            ref uint pcReturned
        );

        /// <summary>
        /// The Enum* imports share one contract. With a buffer that is too small, they return
        /// false, set ERROR_INSUFFICIENT_BUFFER and write the needed byte count to pcbNeeded. With
        /// a large enough buffer, they fill it and write the entry count to pcReturned.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnumMonitors(
            string pName, uint level, IntPtr pMonitors,
            uint cbBuf, ref uint pcbNeeded, ref uint pcReturned
        );

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnumPrintProcessors(
            string pName, string pEnvironment, uint Level,
            IntPtr pPrintProcessorInfo, uint cbBuf, ref uint cbNeeded,
            ref uint cReturned
        );

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnumPorts(
            string pName,
            uint level,
            IntPtr lpbPorts,
            uint cbBuf,
            ref uint pcbNeeded,
            ref uint pcReturned
        );

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnumPrinterDrivers(
            string pName,
            string pEnvironment,
            uint level,
            IntPtr pDriverInfo,
            uint cdBuf,
            ref uint pcbNeeded,
            ref uint pcReturned
        );

        /// <summary>
        /// The struct is passed by ref, so its three strings are marshaled for the duration of the
        /// call; the wrapper below passes IntPtr.Zero for the server.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool AddMonitor(
            IntPtr pName, uint Level, ref MONITOR_INFO_2 pMonitors
        );

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool AddPrintProcessor(
            IntPtr pName, string pEnvironment, string pPathName,
            string pPrintProcessorName
        );

        /// <summary>
        /// Returns a printer handle, or IntPtr.Zero on failure; the AddPrinter(PRINTER_INFO_2)
        /// wrapper closes any handle it gets at once.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr AddPrinter(
            string pName, uint Level, [In] ref PRINTER_INFO_2 pPrinter
        );

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DeletePrinter(
            IntPtr hPrinter
        );

        /// <summary>
        /// Used both for real printer names in UninstallPrinter and for ",XcvMonitor &lt;name&gt;"
        /// strings that yield a monitor handle for XcvData.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool OpenPrinter(
            string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault
        );

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(
            IntPtr hPrinter
        );

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool GetPrintProcessorDirectory(
            IntPtr pName, string pEnv, int Level, [Out] StringBuilder outPath,
            int bufferSize, ref int Length
        );

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetPrinterDriverDirectory(
            IntPtr pName,
            string environment,
            int Level,
            [Out] StringBuilder outPath,
            int bufferSize,
            ref int Bytes
        );

        /// <summary>
        /// Takes the driver info as a raw pointer, so AddDriver must marshal DRIVER_INFO_6 into
        /// unmanaged memory itself and release it afterwards.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool AddPrinterDriverEx(
            IntPtr name,
            int level,
            IntPtr driverInfo,
            uint copyFlags
        );

        /// <summary>
        /// The environment is a raw pointer, so UninstallPrinterDriver builds it with
        /// StringToHGlobalUni and frees it itself.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeletePrinterDriverEx(
            IntPtr systemName,
            IntPtr environment,
            string driverName,
            int deleteFlags,
            int versionFlags
        );

        /// <summary>
        /// Sends a named command such as "AddPort" or "DeletePort" with an input byte block to a
        /// monitor handle. The BOOL result and dwStatus are separate, and the port helpers here
        /// return dwStatus.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool XcvData(
            IntPtr hXcv,
            [MarshalAs(UnmanagedType.LPWStr)] string pszDataName,
            IntPtr InputData,
            uint cbInputData,
            IntPtr OutputData,
            uint cbOutputData,
            out uint cbOutputNeeded,
            out uint dwStatus
        );

        /// <summary>
        /// Flag set read from PORT_INFO_2.fPortType; a port that can be both read and written
        /// reports Write | Read = 3.
        /// </summary>
        [Flags]
        public enum PortType : int
        {
            Write = 1,

            Read = 2,

            Redirected = 4,

            NetAttached = 8
        }

        /// <summary>
        /// These lengths count characters for the ByValTStr fields of PortData. Because that struct
        /// is Unicode, each character takes two bytes; for example, MAX_PORTNAME_LEN 64 becomes 128
        /// bytes.
        /// </summary>
        public const int MAX_PORTNAME_LEN = 64;
        public const int MAX_NETWORKNAME_LEN = 49;
        public const int MAX_SNMP_COMMUNITY_STR_LEN = 33;
        public const int MAX_QUEUENAME_LEN = 33;
        public const int MAX_IPADDR_STR_LEN = 16;
        public const int RESERVED_BYTE_ARRAY_SIZE = 540;
        /// <summary>
        /// Copy flags for AddPrinterDriverEx; AddDriver combines APD_COPY_NEW_FILES |
        /// APD_COPY_FROM_DIRECTORY, which is 0x08 | 0x10 = 0x18.
        /// </summary>
        private const uint APD_STRICT_UPGRADE = 0x00000001;
        private const uint APD_STRICT_DOWNGRADE = 0x00000002;
        private const uint APD_COPY_ALL_FILES = 0x00000004;
        private const uint APD_COPY_NEW_FILES = 0x00000008;
        private const uint APD_COPY_FROM_DIRECTORY = 0x00000010;

        /// <summary>
        /// Input block for the "AddPort" XcvData command on the TCP/IP monitor. Field order and the
        /// fixed character and byte sizes define the unmanaged bytes sent, so reordering or
        /// resizing any field changes what XcvData receives. AddLocalPort fills cbSize with
        /// Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PortData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PORTNAME_LEN)] public string sztPortName;
            public uint dwVersion;
            public uint dwProtocol;
            public uint cbSize;
            public uint dwReserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_NETWORKNAME_LEN)] public string sztHostAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_SNMP_COMMUNITY_STR_LEN)] public string sztSNMPCommunity;
            public uint dwDoubleSpool;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_QUEUENAME_LEN)] public string sztQueue;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_IPADDR_STR_LEN)] public string sztIPAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = RESERVED_BYTE_ARRAY_SIZE)]
            public byte[] Reserved;

            public uint dwPortNumber;
            public uint dwSNMPEnabled;
            public uint dwSNMPDevIndex;
        }

        /// <summary>
        /// EnumPrinters steps through its native buffer by Marshal.SizeOf of this struct, so the
        /// layout must keep the native entry size. The struct is also passed by ref to AddPrinter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINTER_INFO_2
        {
            [MarshalAs(UnmanagedType.LPTStr)] public string pServerName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pPrinterName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pShareName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pPortName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDriverName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pComment;
            [MarshalAs(UnmanagedType.LPTStr)] public string pLocation;
            /// <summary>
            /// pDevMode and pSecurityDescriptor stay raw pointers. After EnumPrinters they point
            /// into the block handed back through bufferAddress and are only valid until that block
            /// is freed.
            /// </summary>
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.LPTStr)] public string pSepFile;
            [MarshalAs(UnmanagedType.LPTStr)] public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDatatype;
            [MarshalAs(UnmanagedType.LPTStr)] public string pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        };

        /// <summary>
        /// GetPorts steps through its buffer by Marshal.SizeOf of this struct; all of its fields
        /// are copied out, so nothing here points back into the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PORT_INFO_2
        {
            [MarshalAs(UnmanagedType.LPTStr)] public string pPortName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pMonitorName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDescription;
            public PortType fPortType;
            internal uint Reserved;
        };

        public struct DRIVER_INFO_2
        {
            public uint cVersion;
            [MarshalAs(UnmanagedType.LPTStr)] public string pName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pEnvironment;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDriverPath;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDataFile;
            [MarshalAs(UnmanagedType.LPTStr)] public string pConfigFile;
        };

        /// <summary>
        /// AddDriver marshals this struct with StructureToPtr. CharSet.Unicode makes each LPTStr a
        /// wide string, matching the Unicode AddPrinterDriverEx import.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DRIVER_INFO_6
        {
            public uint cVersion;
            [MarshalAs(UnmanagedType.LPTStr)] public string pName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pEnvironment;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDriverPath;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDataFile;
            [MarshalAs(UnmanagedType.LPTStr)] public string pConfigFile;
            [MarshalAs(UnmanagedType.LPTStr)] public string pHelpFile;
            /// <summary>
            /// This field is not marshaled. The caller supplies the pointer and owns its memory,
            /// and the DestroyStructure call in AddDriver does not free it.
            /// </summary>
            public IntPtr pDependentFiles;
            [MarshalAs(UnmanagedType.LPTStr)] public string pMonitorName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDefaultDataType;
            [MarshalAs(UnmanagedType.LPTStr)] public string pPreviousNames;

            [MarshalAs(UnmanagedType.Struct)] public System.Runtime.InteropServices.ComTypes.FILETIME driverDate;

            public ulong driverVersion;
            [MarshalAs(UnmanagedType.LPTStr)] public string pMfgName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pOemUrl;
            [MarshalAs(UnmanagedType.LPTStr)] public string pHardwareId;
            [MarshalAs(UnmanagedType.LPTStr)] public string pProvider;
        };

        /// <summary>
        /// GetDrivers reads this struct at level 8. Its strings are copied into managed strings,
        /// but pDependentFiles still points into the buffer that GetDrivers hands back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DRIVER_INFO_8
        {
            public uint cVersion;
            [MarshalAs(UnmanagedType.LPTStr)] public string pName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pEnvironment;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDriverPath;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDataFile;
            [MarshalAs(UnmanagedType.LPTStr)] public string pConfigFile;
            [MarshalAs(UnmanagedType.LPTStr)] public string pHelpFile;
            public IntPtr pDependentFiles;
            [MarshalAs(UnmanagedType.LPTStr)] public string pMonitorName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDefaultDataType;
            [MarshalAs(UnmanagedType.LPTStr)] public string pPreviousNames;

            [MarshalAs(UnmanagedType.Struct)] public System.Runtime.InteropServices.ComTypes.FILETIME driverDate;

            public ulong driverVersion;
            [MarshalAs(UnmanagedType.LPTStr)] public string pMfgName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pOemUrl;
            [MarshalAs(UnmanagedType.LPTStr)] public string pHardwareId;
            [MarshalAs(UnmanagedType.LPTStr)] public string pProvider;
            [MarshalAs(UnmanagedType.LPTStr)] public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPTStr)] public string pVendorSetup;
            [MarshalAs(UnmanagedType.LPTStr)] public string pColorProfiles;
            [MarshalAs(UnmanagedType.LPTStr)] public string pInfPath;
            public uint pDriverAndAttributes;
            [MarshalAs(UnmanagedType.LPTStr)] public string pCoreDriverDependencies;
            [MarshalAs(UnmanagedType.Struct)] public System.Runtime.InteropServices.ComTypes.FILETIME ftMinInboxDriverVerDate;
            public ulong MinInboxDriverVersion;
        };

        /// <summary>
        /// Used both for entries read by GetMonitors and as the input built by AddMonitor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MONITOR_INFO_2
        {
            [MarshalAs(UnmanagedType.LPTStr)] public string pName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pEnvironment;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDLLName;
        };

        /// <summary>
        /// Input block for the "DeletePort" XcvData command. With CharSet.Unicode the 64-char name
        /// takes 128 bytes, followed by the 98-byte Reserved array and two uints. Marshal.SizeOf of
        /// this struct is the byte count DeleteLocalPort sends.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DELETE_PORT_DATA_1
        {
            /// <summary>
            /// Has the same name and value as the class-level constant; inside this struct the
            /// attribute below resolves to this one.
            /// </summary>
            public const int MAX_PORTNAME_LEN = 64;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PORTNAME_LEN)]
            public string psztPortName;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 98)]
            public byte[] Reserved;
            public uint dwVersion;
            public uint dwReserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINTPROCESSOR_INFO_1
        {
            [MarshalAs(UnmanagedType.LPTStr)] public string pName;
        }

        /// <summary>
        /// Passed by ref to OpenPrinter. Every caller here leaves both pointers zero and varies
        /// only DesiredAccess.
        /// </summary>
        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        /// <summary>
        /// Environment names for the spooler calls. GetProcessorDriver also embeds the environment
        /// string into a registry path, so the exact spelling matters there.
        /// </summary>
        public static string Environment32 = "Windows NT x86";
        public static string Environment64 = "Windows x64";

        /// <summary>
        /// Returns every level-2 printer entry matching Flags, with a null Name. The method
        /// allocates the buffer and does not free it; bufferAddress gives it to the caller. The
        /// caller must call Marshal.FreeHGlobal once it no longer needs the IntPtr fields of the
        /// returned structs.
        /// </summary>
        public static List<PRINTER_INFO_2> EnumPrinters(PrinterEnumFlags Flags, out IntPtr bufferAddress)
        {
            List<PRINTER_INFO_2> ret = new List<PRINTER_INFO_2>();
            bufferAddress = IntPtr.Zero;

            // initial call to EnumPrinters() to get the buffer size
            uint needed = 0;
            uint returned = 0;
            // The sizing call passes no buffer and is expected to fail. If it succeeds, the method
            // returns null rather than an empty list, so callers must handle null.
            if (EnumPrinters(Flags, null, 2, IntPtr.Zero, 0, ref needed, ref returned))
                return null;

            // Read straight after the call, before any other interop can overwrite the thread's
            // last error.
            var lastWin32Error = Marshal.GetLastWin32Error();
            if (lastWin32Error == ERROR_INSUFFICIENT_BUFFER)
            {
                // needed comes from the sizing call. If more printer data appears between the two
                // calls, the fill call fails again and that error reaches the Win32Exception
                // below.
                var pAddr = Marshal.AllocHGlobal((int)needed);
                bufferAddress = pAddr;
                if (EnumPrinters(Flags, null, 2, pAddr, needed, ref needed, ref returned))
                {
                    // Moving memory by the size of each structure
                    var offset = pAddr.ToInt64();
                    var type = typeof(PRINTER_INFO_2);
                    var size = Marshal.SizeOf(type);
                    // Entries form a packed array at the start of the buffer. For example, with
                    // returned = 3 they are read at pAddr, pAddr + size and pAddr + 2*size.
                    // PtrToStructure copies their strings into managed strings.
                    for (var i = 0; i < returned; i++)
                    {
                        var obj = (PRINTER_INFO_2)Marshal.PtrToStructure(new IntPtr(offset), type);
                        ret.Add(obj);
                        offset += size;
                    }
                    return ret;
                }
                lastWin32Error = Marshal.GetLastWin32Error();
            }

            // insufficent buffer, or other error
            throw new Win32Exception(lastWin32Error);
        }

        /// <summary>
        /// Lists print processor names at level 1, passing empty strings as server and environment.
        /// Unlike the other enumerators it never throws Win32Exception. A successful sizing call
        /// yields null, while a different error or a failed fill call yields an empty list.
        /// </summary>
        public static List<PRINTPROCESSOR_INFO_1> EnumPrintProcessors()
        {
            List<PRINTPROCESSOR_INFO_1> ret = new List<PRINTPROCESSOR_INFO_1>();

            // initial call to EnumPrintProcessors() to get the buffer size
            uint needed = 0;
            uint returned = 0;
            if (EnumPrintProcessors("", "", 1, IntPtr.Zero, 0, ref needed, ref returned))
            {
                return null;
            }
            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr pAddr = Marshal.AllocHGlobal((int)needed);
                if (EnumPrintProcessors("", "", 1, pAddr, needed, ref needed, ref returned))
                {
                    // Moving memory by the size of each structure
                    long offset = pAddr.ToInt64();
                    var type = typeof(PRINTPROCESSOR_INFO_1);
                    int size = Marshal.SizeOf(type);
                    for (int i = 0; i < returned; i++)
                    {
                        PRINTPROCESSOR_INFO_1 obj = (PRINTPROCESSOR_INFO_1)Marshal.PtrToStructure(new IntPtr(offset), type);
                        ret.Add(obj);
                        offset += size;
                    }
                    // The block can be released here because PRINTPROCESSOR_INFO_1 holds only a
                    // string, which PtrToStructure has already copied.
                    Marshal.FreeHGlobal(pAddr);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns level-2 monitor entries for a null server name. A sizing call that unexpectedly
        /// succeeds throws a plain Exception instead of returning.
        /// </summary>
        public static List<MONITOR_INFO_2> GetMonitors()
        {
            List<MONITOR_INFO_2> ret = new List<MONITOR_INFO_2>();
            // initial call to EnumMonitors() to get the buffer size
            uint pcbNeeded = 0;
            uint pcReturned = 0;
            if (EnumMonitors(null, 2, IntPtr.Zero, 0, ref pcbNeeded, ref pcReturned))
                throw new Exception("EnumMonitors should fail!");
            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr pAddr = Marshal.AllocHGlobal((int)pcbNeeded);
                if (EnumMonitors(null, 2, pAddr, pcbNeeded, ref pcbNeeded, ref pcReturned))
                {
                    // Moving memory by the size of each structure
                    IntPtr offset = pAddr;
                    for (int i = 0; i < pcReturned; i++)
                    {
                        ret.Add(
                            (MONITOR_INFO_2)Marshal.PtrToStructure(offset, typeof(MONITOR_INFO_2))
                        );
                        // The offset advances by the managed size of MONITOR_INFO_2 on each step,
                        // which must equal the stride of the native array.
                        offset = new IntPtr(offset.ToInt64() +
                                            Marshal.SizeOf(typeof(MONITOR_INFO_2)));
                    }
                    // Freed before returning because all three fields are strings already copied
                    // into the list.
                    Marshal.FreeHGlobal(pAddr);
                    return ret;
                }
            }

            // insufficent buffer, or other error
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Same two-call pattern as GetMonitors, for level-2 port entries. The block is freed
        /// before returning because PORT_INFO_2 holds only copied strings and plain values.
        /// </summary>
        public static List<PORT_INFO_2> GetPorts()
        {
            List<PORT_INFO_2> ret = new List<PORT_INFO_2>();
            // initial call to EnumPorts() to get the buffer size
            uint pcbNeeded = 0;
            uint pcReturned = 0;
            if (EnumPorts(null, 2, IntPtr.Zero, 0, ref pcbNeeded, ref pcReturned))
                throw new Exception("EnumPorts should fail!");
            int lastWin32Error = Marshal.GetLastWin32Error();
            if (lastWin32Error == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr pAddr = Marshal.AllocHGlobal((int)pcbNeeded);
                if (EnumPorts(null, 2, pAddr, pcbNeeded, ref pcbNeeded, ref pcReturned))
                {
                    // Moving memory by the size of each structure
                    IntPtr offset = pAddr;
                    for (int i = 0; i < pcReturned; i++)
                    {
                        var portStructure =
                            (PORT_INFO_2)Marshal.PtrToStructure(offset, typeof(PORT_INFO_2));
                        ret.Add(portStructure);
                        offset = new IntPtr(offset.ToInt64() +
                                            Marshal.SizeOf(typeof(PORT_INFO_2)));
                    }
                    Marshal.FreeHGlobal(pAddr);
                    return ret;
                }

                // Replaces the expected sizing error, so the exception reports why the fill call
                // failed.
                lastWin32Error = Marshal.GetLastWin32Error();
            }

            // insufficent buffer, or other error
            throw new Win32Exception(lastWin32Error);
        }

        /// <summary>
        /// Enumerates installed drivers at level 8 with null server and environment. As in
        /// EnumPrinters, the block is not freed. bufferAddress hands it to the caller, who frees it
        /// once pDependentFiles is no longer needed. bufferAddress stays IntPtr.Zero on every
        /// throwing path because it is assigned only after the fill call succeeds.
        /// </summary>
        public static List<DRIVER_INFO_8> GetDrivers(out IntPtr bufferAddress)
        {
            bufferAddress = IntPtr.Zero;
            List<DRIVER_INFO_8> ret = new List<DRIVER_INFO_8>();
            // initial call to EnumPrinterDrivers() to get the buffer size
            uint pcbNeeded = 0;
            uint pcReturned = 0;
            if (EnumPrinterDrivers(null, null, 8, IntPtr.Zero, 0, ref pcbNeeded, ref pcReturned))
                throw new Exception("EnumPrinterDrivers should fail!");
            int lastWin32Error = Marshal.GetLastWin32Error();
            // more memory
            if (lastWin32Error == ERROR_INSUFFICIENT_BUFFER)
            {
                IntPtr pAddr = Marshal.AllocHGlobal((int)pcbNeeded);
                if (EnumPrinterDrivers(null, null, 8, pAddr, pcbNeeded, ref pcbNeeded,
                                       ref pcReturned))
                {
                    // Moving memory by the size of each structure
                    long offset = pAddr.ToInt64();
                    var type = typeof(DRIVER_INFO_8);
                    long size = Marshal.SizeOf(type);
                    for (int i = 0; i < pcReturned; i++)
                    {
                        var obj = (DRIVER_INFO_8)Marshal.PtrToStructure(new IntPtr(offset), type);
                        ret.Add(obj);
                        offset += size;
                    }
                    bufferAddress = pAddr;
                    return ret;
                }

                lastWin32Error = Marshal.GetLastWin32Error();
            }

            // insufficent buffer, or other error
            throw new Win32Exception(lastWin32Error);
        }

        /// <summary>
        /// Opens the named printer with the access mask in DesiredAccess and deletes it. The handle
        /// is closed in finally whether or not the delete succeeded. Each failure surfaces as a
        /// Win32Exception carrying the error read right after the failing call.
        /// </summary>
        public static void UninstallPrinter(string printerName)
        {
            var pDesiredPrinter = IntPtr.Zero;
            var @default = new PRINTER_DEFAULTS { DesiredAccess = 983052, pDatatype = IntPtr.Zero, pDevMode = IntPtr.Zero };
            try
            {
                if (!OpenPrinter(printerName, out pDesiredPrinter, ref @default))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                if (!DeletePrinter(pDesiredPrinter))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            catch (Exception EX)
            {
                throw EX;
            }
            finally
            {
                // Only a non-zero handle left by OpenPrinter is closed; the result of ClosePrinter
                // is ignored.
                if (IntPtr.Zero != pDesiredPrinter)
                    ClosePrinter(pDesiredPrinter);
            }
        }

        /// <summary>
        ///     Removes a particular print driver from the target system.
        /// </summary>
        /// <param name="driverName"></param>
        /// <param name="environment"></param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool UninstallPrinterDriver(string driverName, string environment, ILogManager logManager)
        {
            logManager.WriteDebug("Entered uninstall routine for printer driver: " + driverName + " - env: " + environment + ".");
            
            // A null server pointer targets the local machine; a null environment selects its
            // current environment.
            var pEnvironment = Marshal.StringToHGlobalUni(environment);
            try
            {
                // The delete flag and version mask are literal values. Failure is reported only as
                // false, and no error code is read or logged here.
                if (!DeletePrinterDriverEx(IntPtr.Zero, pEnvironment, driverName, 0x00000004, 0))
                {
                    return false;
                }
            }
            finally
            {
                // Runs on both the false and true paths. With a null environment,
                // StringToHGlobalUni gives IntPtr.Zero and FreeHGlobal of zero does nothing.
                Marshal.FreeHGlobal(pEnvironment);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Creates a printer from printerInfo with an empty server name. Returns 0, or the Win32
        /// error code when no handle comes back. The new handle is not handed out, so it is closed
        /// at once.
        /// </summary>
        public static int AddPrinter(PRINTER_INFO_2 printerInfo)
        {
            var hPrinter = AddPrinter("", 2, ref printerInfo);
            if (IntPtr.Zero == hPrinter)
            {
                return Marshal.GetLastWin32Error();
            }

            ClosePrinter(hPrinter);
            return 0;
        }

        /// <summary>
        /// Returns the print processor directory for environment, for example Environment64, and
        /// throws Win32Exception on failure. The buffer size passed matches the StringBuilder
        /// capacity of 1048.
        /// </summary>
        public static string GetProcessorDirectory(string environment)
        {
            var result = 0;
            var path = new StringBuilder(1048);
            if (!GetPrintProcessorDirectory(IntPtr.Zero, environment, 1, path, 1048, ref result))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return path.ToString();
        }

        /// <summary>
        /// Reads the "Driver" value under the processor's key in the spooler registry tree. For
        /// example, environment "Windows x64" and processor P give ...\Environments\Windows
        /// x64\Print Processors\P. A missing key or value yields string.Empty, never null.
        /// </summary>
        public static string GetProcessorDriver(string environment, string processorName)
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            using (var printProc = hklm.OpenSubKey($"SYSTEM\\CurrentControlSet\\Control\\Print\\Environments\\{environment}\\Print Processors\\{processorName}"))
                return printProc?.GetValue("Driver")?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Returns the printer driver directory for environment. On failure it returns string.Empty
        /// instead of throwing, unlike GetProcessorDirectory.
        /// </summary>
        public static string GetDriverDirectory(string environment)
        {
            var driverPath = new StringBuilder(1024 * 4);
            var nBytesNeeded = 0;
            if (!GetPrinterDriverDirectory(IntPtr.Zero, environment, 1, driverPath, 4096, ref nBytesNeeded))
                return string.Empty;

            return driverPath.ToString();
        }

        /// <summary>
        /// Copies driverInfo into unmanaged memory and installs it at level 6 with copy flags 0x18.
        /// Any spooler failure becomes a Win32Exception after the cleanup in finally runs.
        /// </summary>
        public static void AddDriver(DRIVER_INFO_6 driverInfo)
        {
            IntPtr hDriverInfo = IntPtr.Zero;

            try
            {
                hDriverInfo = Marshal.AllocHGlobal(Marshal.SizeOf(driverInfo));
                // fDeleteOld is false because the block is fresh from AllocHGlobal and holds no
                // marshaled strings to free yet.
                Marshal.StructureToPtr(driverInfo, hDriverInfo, false);

                if (!AddPrinterDriverEx(IntPtr.Zero, 6, hDriverInfo, APD_COPY_NEW_FILES | APD_COPY_FROM_DIRECTORY))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                if (hDriverInfo != IntPtr.Zero)
                {
                    // DestroyStructure frees the string copies that StructureToPtr allocated, so
                    // it must run before FreeHGlobal, which releases only the block itself. The
                    // zero check skips both when AllocHGlobal failed before assignment.
                    Marshal.DestroyStructure(hDriverInfo, typeof(DRIVER_INFO_6));
                    Marshal.FreeHGlobal(hDriverInfo);
                }
            }
        }

        /// <summary>
        /// Registers a monitor DLL under monitorName for monitorEnvironment with a null server.
        /// Returns 0, or the Win32 error code on failure.
        /// </summary>
        public static int AddMonitor(string monitorName, string monitorDll, string monitorEnvironment, ILogManager logManager)
        {
            // Declared without an initializer; C# requires all three fields to be assigned before
            // the struct is passed by ref, which the following assignments do.
            MONITOR_INFO_2 monitorInfo;

            monitorInfo.pDLLName = monitorDll;
            monitorInfo.pEnvironment = monitorEnvironment;
            monitorInfo.pName = monitorName;

            logManager.WriteDebug("Monitor: " + monitorName + ". DLL: " + monitorDll + ". Env: " + monitorEnvironment);

            if (!AddMonitor(IntPtr.Zero, 2, ref monitorInfo))
            {
                return Marshal.GetLastWin32Error();
            }

            return 0;
        }

        /// <summary>
        /// Deletes portName through the monitor's "DeletePort" XcvData command. Returns the
        /// OpenPrinter error when no monitor handle is obtained; otherwise returns XcvData's
        /// dwStatus, where 0 means success.
        /// </summary>
        public static int DeleteLocalPort(string portName, string monitorName, ILogManager logManager)
        {
            var pHandle = IntPtr.Zero;
            var defaults = new PRINTER_DEFAULTS { pDatatype = IntPtr.Zero, pDevMode = IntPtr.Zero, DesiredAccess = 1};

            // Any name containing "local" in any case, such as "localspl.dll", becomes "Local
            // Port". "tcpmon.dll" in any case becomes "Standard TCP/IP Port", and other names pass
            // unchanged. A null monitorName throws NullReferenceException at ToLower.
            if (monitorName.ToLower().Contains("local"))
            {
                monitorName = "Local Port";
            }
            else if (monitorName.Equals("tcpmon.dll", StringComparison.OrdinalIgnoreCase))
            {
                logManager.WriteDebug("Detected standard TCP monitor. Setting monitor name to be: Standard TCP/IP Port");
                monitorName = "Standard TCP/IP Port";
            }
            
            // An empty server part before the comma targets the local spooler, giving strings such
            // as ",XcvMonitor Local Port".
            string delPortString = ",XcvMonitor " + monitorName;
            
            logManager.WriteDebug("Getting monitor handle for: " + delPortString);

            if (!OpenPrinter(delPortString, out pHandle, ref defaults))
            {
                return Marshal.GetLastWin32Error();
            }
            
            logManager.WriteDebug("Monitor handle gotten. Attempting to delete port.");

            var del_port_data_1 = new DELETE_PORT_DATA_1 { psztPortName = portName, dwReserved = 0, dwVersion = 1 };
            // The full marshaled struct size is also the byte count given to XcvData, so the
            // monitor receives the fixed name field, the reserved bytes and both uints.
            uint size = (uint)Marshal.SizeOf(del_port_data_1);

            var ptr = Marshal.AllocHGlobal((int)size);
            Marshal.StructureToPtr(del_port_data_1, ptr, true);

            logManager.WriteDebug("Issuing delete port call.");

            // The BOOL result and the needed-size output are discarded; only dwStatus is kept.
            XcvData(pHandle, "DeletePort", ptr, size, IntPtr.Zero, 0, out _, out var ret);

            logManager.WriteDebug("Port deletion call result: " + ret + ".");

            // Handle and buffer are released only on this path; the early return above happens
            // before either exists.
            ClosePrinter(pHandle);
            Marshal.FreeHGlobal(ptr);

            return (int)ret;
        }

        /// <summary>
        /// Adds portName through the "AddPort" XcvData command on the chosen monitor. Non-TCP
        /// monitors receive a null-terminated UTF-16 name, while the TCP monitor receives a
        /// PortData block. Returns the OpenPrinter error if the monitor can't be opened, otherwise
        /// XcvData's dwStatus.
        /// </summary>
        public static int AddLocalPort(string portName, string monitorName, ILogManager logManager)
        {
            var pHandle = IntPtr.Zero;
            var defaults = new PRINTER_DEFAULTS { pDatatype = IntPtr.Zero, pDevMode = IntPtr.Zero, DesiredAccess = 1 };
            var isProtocolNetwork = false;

            // Uses the same name mapping as DeleteLocalPort; only the tcpmon.dll case switches the
            // input to PortData.
            if (monitorName.ToLower().Contains("local"))
            {
                monitorName = "Local Port";
            }
            else if (monitorName.Equals("tcpmon.dll", StringComparison.OrdinalIgnoreCase))
            {
                logManager.WriteDebug("Detected standard TCP monitor. Setting monitor name to be: Standard TCP/IP Port");
                monitorName = "Standard TCP/IP Port";
                isProtocolNetwork = true;
            }

            string monitorString = ",XcvMonitor " + monitorName;
            
            logManager.WriteDebug("Getting monitor handle for: " + monitorString);

            if (!OpenPrinter(monitorString, out pHandle, ref defaults))
            {
                return Marshal.GetLastWin32Error();
            }
            
            logManager.WriteDebug("Monitor handle gotten. Attempting to add port.");

            uint pcbNeeded;
            uint pReturn = 13; // ERROR_INVALID_PARAMETER

            if (!isProtocolNetwork)
            {
                // The terminator becomes one of the copied chars. For example, "PORT1" grows to 6
                // chars, so size is 12 bytes, at 2 bytes per UTF-16 char.
                if (!portName.EndsWith("\0")) portName = portName + "\0";

                var size = portName.Length * 2;
                var ptr = Marshal.AllocHGlobal(size);

                // Marshal.Copy of a char[] writes raw UTF-16 code units, which is why the byte
                // count is Length * 2.
                Marshal.Copy(portName.ToCharArray(), 0, ptr, portName.Length);

                logManager.WriteDebug("Issuing add port call.");

                XcvData(pHandle, "AddPort", ptr, (uint)size, IntPtr.Zero, 0, out pcbNeeded, out pReturn);

                logManager.WriteDebug("Port addition call result: " + pReturn + ".");

                ClosePrinter(pHandle);
                Marshal.FreeHGlobal(ptr);
            }
            else
            {
                logManager.WriteDebug("Adding network port to the system.");

                if (!portName.EndsWith("\0")) portName = portName + "\0";

                // https://stackoverflow.com/questions/8131088/marshalling-a-double-structure-using-xcvdata-in-c-sharp-winspool-drv
                var portData = new PortData
                {
                    dwVersion = 1,
                    dwProtocol = 1,
                    dwPortNumber = 9100,
                    dwReserved = 0,
                    sztPortName = portName,
                    sztIPAddress = portName,
                    sztHostAddress = portName,
                    sztSNMPCommunity = "public",
                    dwSNMPEnabled = 1,
                    dwSNMPDevIndex = 1,
                };
                // portData is a struct, so cbSize has to be stored after Marshal.SizeOf and before
                // StructureToPtr, which copies the values as they stand at that moment. portName
                // fills the port name, IP address and host address fields alike.
                uint size = (uint)Marshal.SizeOf(portData);
                portData.cbSize = size;

                var ptr = Marshal.AllocHGlobal((int)size);

                Marshal.StructureToPtr(portData, ptr, true);
                XcvData(pHandle, "AddPort", ptr, size, IntPtr.Zero, 0, out pcbNeeded, out pReturn);
                logManager.WriteDebug("Network port add result: " + pReturn + ".");

                ClosePrinter(pHandle);
                Marshal.FreeHGlobal(ptr);
            }
            
            // Both branches assign pReturn through XcvData's out parameter, so the caller gets the
            // monitor's status, with 0 for success.
            return (int)pReturn;
        }

        /// <summary>
        /// Installs a print processor with a null server. driverName goes in as the DLL path
        /// argument and processorName as the processor name, the reverse of this method's parameter
        /// order. Returns 0, or the Win32 error code on failure.
        /// </summary>
        public static int AddPrintProcessor(string environment, string processorName, string driverName)
        {
            if (!AddPrintProcessor(IntPtr.Zero, environment, driverName, processorName))
            {
                return Marshal.GetLastWin32Error();
            }

            return 0;
        }

    }
}
