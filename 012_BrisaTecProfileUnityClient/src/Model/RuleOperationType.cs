/*
 * The operation a rule applies (merge, replace or exclude), each with a display name. Merge is 0
 * and so the default operation.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RuleOperationType
    {
        [EnumDescription(Name = "Merge", Description = "")]
        Merge = 0,
        [EnumDescription(Name = "Replace", Description = "")]
        Replace = 1,
        [EnumDescription(Name = "Exclude", Description = "")]
        Exclude= 2
    }
}
