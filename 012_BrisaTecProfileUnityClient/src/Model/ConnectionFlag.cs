/*
 * Lists the connection kinds as bit flags, so one value can hold several at once, each with a
 * display name given through EnumDescription. Every member after All is a distinct power of two,
 * so joining them with | adds bits: Lan | RdpSession gives 1 + 4 = 5.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    [System.Flags]
    public enum ConnectionFlag
    {
        /// <summary>
        /// All is zero, the empty set of bits, so HasFlag(All) is true for any value of this type.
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
        /// <summary>
        /// AwsWSP's label is the same text as its member name, unlike the spelled-out labels above
        /// it.
        /// </summary>
        [EnumDescription(Name = "AwsWSP", Description = "")]
        AwsWSP = 512,
    }
}
