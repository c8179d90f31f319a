/*
 * Lists how a filter value is compared: exact, negated, containment, prefix, suffix or range,
 * numbered 0 to 6 by position with Is as the default 0.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum FilterMatchType
    {
        [EnumDescription(Name = "Is", Description = "Exactly")]
        Is = 0,

        /// <summary>
        /// IsNot and DoesNotContain are the negated forms of Is and Contains and sit directly after
        /// them.
        /// </summary>
        [EnumDescription(Name = "Is Not", Description = "")]
        IsNot,

        [EnumDescription(Name = "Contains", Description = "")]
        Contains,

        [EnumDescription(Name = "Does Not Contain", Description = "")]
        DoesNotContain,

        [EnumDescription(Name = "Begins With", Description = "")]
        BeginsWith,

        [EnumDescription(Name = "Ends With", Description = "")]
        EndsWith,

        [EnumDescription(Name = "Range", Description = "")]
        Range
    }
}
