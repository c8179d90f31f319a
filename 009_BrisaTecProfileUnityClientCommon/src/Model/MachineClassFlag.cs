/*
 * Defines bit flags for machine classes, six distinct powers of two from 0x0001 to 0x0020, so
 * classes combine with OR; for example DesktopLaptop | MemberServer is 0x0005.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

using System;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    [Flags]
    public enum MachineClassFlag
    {
        /// <summary>
        /// All is zero, so it sets no bit and cannot be isolated with a bitwise AND.
        /// </summary>
        [EnumDescription(Name = "All", Description = "")]
        All = 0,

        [EnumDescription(Name = "Desktop / Laptop", Description = "")]
        DesktopLaptop = 0x0001,

        [EnumDescription(Name = "Terminal Server", Description = "")]
        TerminalServer = 0x0002,

        [EnumDescription(Name = "Member Server", Description = "")]
        MemberServer = 0x0004,

        [EnumDescription(Name = "Domain Controller", Description = "")]
        DomainController = 0x0008,

        [EnumDescription(Name = "Desktop", Description = "")]
        Desktop = 0x0010,

        [EnumDescription(Name = "Laptop", Description = "")]
        Laptop = 0x0020
    }
}
