/*
 * Chooses how a rule's conditions combine, And (0, the default) or Or (1), as the attribute
 * Descriptions spell out.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum FilterRuleAggregateType
    {
        [EnumDescription(Name = "And", Description = "All conditions must be met.")]
        And = 0,

        [EnumDescription(Name = "Or", Description = "Any one condition must be met.")]
        Or = 1
    }
}
