/*
 * Machine classes as bit flags with display names, so several can be combined; All is 0, with no
 * bits set.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    [System.Flags]
    public enum MachineClassFlag
    {
        [EnumDescription(Name = "All", Description = "")]
        All = 0,
        [EnumDescription(Name = "Desktop / Laptop", Description = "")]
        DesktopLaptop = 1,
        [EnumDescription(Name = "Terminal Server", Description = "")]
        TerminalServer = 2,
        [EnumDescription(Name = "Member Server", Description = "")]
        MemberServer = 4,
        [EnumDescription(Name = "Domain Controller", Description = "")]
        DomainController = 8,
        /// <summary>
        /// Desktop and Laptop are the bits 16 and 32, separate from DesktopLaptop at 1, so Desktop
        /// | Laptop is 48 and HasFlag(DesktopLaptop) stays false.
        /// </summary>
        [EnumDescription(Name = "Desktop", Description = "")]
        Desktop = 16,
        [EnumDescription(Name = "Laptop", Description = "")]
        Laptop = 32
    }
}
