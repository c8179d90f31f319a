using System;

namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    /// <summary>
    /// Printer enumeration flags
    /// http://msdn.microsoft.com/en-us/library/cc244669.aspx
    /// </summary>
    [Flags()]
    internal enum PrinterEnumFlags
    {
        PRINTER_ENUM_DEFAULT = 0x00000001,
        PRINTER_ENUM_LOCAL = 0x00000002,
        /// <summary>
        /// CONNECTIONS and FAVORITE have the same value, so they cannot be told apart.
        /// </summary>
        PRINTER_ENUM_CONNECTIONS = 0x00000004,    // NT only
        PRINTER_ENUM_FAVORITE = 0x00000004,
        PRINTER_ENUM_NAME = 0x00000008,
        PRINTER_ENUM_REMOTE = 0x00000010,
        PRINTER_ENUM_SHARED = 0x00000020,
        PRINTER_ENUM_NETWORK = 0x00000040,

        PRINTER_ENUM_EXPAND = 0x00004000,    // expand container
        PRINTER_ENUM_CONTAINER = 0x00008000,    // return container names
        /// <summary>
        /// Mask that covers all eight ICON bits below.
        /// </summary>
        PRINTER_ENUM_ICONMASK = 0x00FF0000,   // valid icon bits, all new apps
        // should have this bit set, icon ids are returned in the bNackicon bits
        // of the PRINTER_INFO_* structure.
        PRINTER_ENUM_ICON1 = 0x00010000,
        PRINTER_ENUM_ICON2 = 0x00020000,
        PRINTER_ENUM_ICON3 = 0x00040000,
        PRINTER_ENUM_ICON4 = 0x00080000,
        PRINTER_ENUM_ICON5 = 0x00100000,
        PRINTER_ENUM_ICON6 = 0x00200000,
        PRINTER_ENUM_ICON7 = 0x00400000,
        PRINTER_ENUM_ICON8 = 0x00800000,
        PRINTER_ENUM_HIDE = 0x01000000,  // old win16\win95\user must interpret this // not an array index
        PRINTER_ENUM_CATEGORY_ALL = 0x02000000,
        PRINTER_ENUM_CATEGORY_3D = 0x04000000,
    }
}
