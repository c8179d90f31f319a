/*
 * Bit flags for the local resources an RDP session may use, one bit per resource with values from
 * 1 to 64, so any set of them can be combined.
 */
using System;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    [Flags]
    public enum RdpResourceFlag
    {
        /// <summary>
        /// No member is 0, so 0 means no resource is selected. As an example, Clipboard | Printers
        /// is 4 + 16 = 20.
        /// </summary>
        [EnumDescription(Name = "Disk Drives", Description = "")]
        DiskDrives = 1 << 0,
        [EnumDescription(Name = "Serial Ports", Description = "")]
        SerialPorts = 1 << 1,
        [EnumDescription(Name = "Clipboard", Description = "")]
        Clipboard = 1 << 2,
        [EnumDescription(Name = "WePOS Devices", Description = "")]
        WeposDevices = 1 << 3,
        [EnumDescription(Name = "Printers", Description = "")]
        Printers = 1 << 4,
        [EnumDescription(Name = "Smart Cards", Description = "")]
        SmartCards = 1 << 5,
        [EnumDescription(Name = "Plug and Play Devices", Description = "")]
        PlugAndPlayDevices = 1 << 6
    }
}
