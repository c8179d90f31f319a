/*
 * Defines bit-flag values for connection kinds, one distinct power of two per member from 1 up to
 * 512, so several can be OR-ed into one value; for example Lan | RdpSession is 5. Each member
 * carries an EnumDescription Name string.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using System;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    [Flags]
    public enum ConnectionFlag
    {
        /// <summary>
        /// Zero sets no bit, so it cannot be picked out with a bitwise AND, and Enum.HasFlag(All)
        /// returns true for any value.
        /// </summary>
        [EnumDescription(Name = "All", Description = "")]
        All = 0,

        [EnumDescription(Name = "LAN", Description = "")]
        Lan = 1,

        [EnumDescription(Name = "Dial-up / VPN", Description = "")]
        DialupVpn = 2,

        [EnumDescription(Name = "RDP Session", Description = "")]
        RdpSession = 4,

        [EnumDescription(Name = "ICA Session", Description = "")]
        IcaSession = 8,

        [EnumDescription(Name = "PCoIP Session", Description = "")]
        PcoipSession = 16,

        [EnumDescription(Name = "Console Session", Description = "")]
        ConsoleSession = 32,

        [EnumDescription(Name = "VMware Blast", Description = "")]
        VmwareBlast = 64,

        [EnumDescription(Name = "Amazon AppStream", Description = "")]
        AwsAppStream = 128,

        [EnumDescription(Name = "Nutanix Xi Frame", Description = "")]
        NutanixXi = 256,

        [EnumDescription(Name = "AwsDCV", Description = "")]
        AwsDCV = 512
    }
}
