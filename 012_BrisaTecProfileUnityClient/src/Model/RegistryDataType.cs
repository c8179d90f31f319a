/*
 * Registry value data types, each displayed by its Windows REG_* type name.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RegistryDataType
    {
        /// <summary>
        /// The numbers follow this enum's own order, not the Windows REG_* type codes: Sz is 4 and
        /// Binary is 0 here.
        /// </summary>
        [EnumDescription(Name = "REG_BINARY", Description = "")]
        Binary = 0,
        [EnumDescription(Name = "REG_DWORD", Description = "")]
        Dword = 1,
        [EnumDescription(Name = "REG_EXPAND_SZ", Description = "")]
        ExpandSz = 2,
        [EnumDescription(Name = "REG_MULTI_SZ", Description = "")]
        MultiSz = 3,
        [EnumDescription(Name = "REG_SZ", Description = "")]
        Sz = 4,
        [EnumDescription(Name = "REG_QWORD", Description = "")]
        Qword = 5
    }
}
