/*
 * Defines a bit-flag set of local resources for an RDP session, one bit per resource from 1 to 64.
 * No member has the value 0, so an empty set is the unnamed value 0.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Local resource flags of an RDP session
    /// </summary>
    [Flags]
    public enum RdpResourceFlag
    {
        /// <summary>
        /// Members combine with OR. For example, DiskDrives | Clipboard | Printers is 1 + 4 + 16 =
        /// 21, and (value &amp; Printers) != 0 tests for one resource.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Disk Drives", Description = "")]
        DiskDrives = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Serial Ports", Description = "")]
        SerialPorts = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Clipboard", Description = "")]
        Clipboard = 4,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "WePOS Devices", Description = "")]
        WeposDevices = 8,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Printers", Description = "")]
        Printers = 16,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Smart Cards", Description = "")]
        SmartCards = 32,

        /// <summary>
        /// All seven bits set together give 127.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Plug and Play Devices", Description = "")]
        PlugAndPlayDevices = 64
    }
}
