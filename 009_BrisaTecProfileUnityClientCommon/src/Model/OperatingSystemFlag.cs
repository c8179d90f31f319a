/*
 * Defines a bit-flag set of Windows releases, one bit per release from 1 up to 131072, so several
 * systems can be held in one value by OR-ing members together. The zero member is named All and
 * carries no bit.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Flags for different operating systems as defined by bit positions
    /// </summary>
    [System.Flags]
    public enum OperatingSystemFlag
    {
        /// <summary>
        /// All is 0, the value with no bits set. OR-ing it into a set changes nothing, and
        /// HasFlag(All) returns true for every value, so code must test for All by equality rather
        /// than as a bit.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "All", Description = "")]
        All = 0,

        /// <summary>
        /// Each member below doubles the previous one. For example, Win7 | Win10 is 32 | 1024 =
        /// 1056, and (value &amp; Win7) != 0 tests for Windows 7 within that combination.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2000", Description = "")]
        Win2000 = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "XP", Description = "")]
        WinXp = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2003", Description = "")]
        Win2003 = 4,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Vista", Description = "")]
        WinVista = 8,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2008", Description = "")]
        Win2008 = 16,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "7", Description = "")]
        Win7 = 32,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2012", Description = "")]
        Win2012 = 64,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "8", Description = "")]
        Win8 = 128,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "8.1", Description = "")]
        Win81 = 256,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2012 R2", Description = "")]
        Win2012R2 = 512,

        /// <summary>
        /// From Win10 onward, the attributes set only Name and omit Description.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "10")]
        Win10 = 1024,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2016")]
        Win2016 = 2048,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2019")]
        Win2019 = 4096,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "11")]
        Win11 = 8192,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2022")]
        Win2022 = 16384,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Win10IoT")]
        Win10IoT = 32768,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Win11IoT")]
        Win11IoT = 65536,

        /// <summary>
        /// Win2025 occupies bit 17. The next member would be 262144, and the underlying int leaves
        /// room up to bit 30 before the sign bit.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "2025")]
        Win2025 = 131072
    }
}
