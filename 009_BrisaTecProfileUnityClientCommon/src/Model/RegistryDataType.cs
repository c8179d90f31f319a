/*
 * Lists registry value data types, each labeled with its REG_ name.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of registry keys
    /// </summary>
    public enum RegistryDataType
    {
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "REG_BINARY", Description = "")]
        Binary = 0,

        /// <summary>
        /// Only Binary has an explicit value, and each later member adds one: Dword 1, ExpandSz 2,
        /// MultiSz 3, Sz 4, Qword 5. These differ from the Win32 REG_ type codes, so conversion
        /// needs a mapping rather than a cast.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "REG_DWORD", Description = "")]
        Dword,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "REG_EXPAND_SZ", Description = "")]
        ExpandSz,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "REG_MULTI_SZ", Description = "")]
        MultiSz,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "REG_SZ", Description = "")]
        Sz,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "REG_QWORD", Description = "")]
        Qword,
    }
}
