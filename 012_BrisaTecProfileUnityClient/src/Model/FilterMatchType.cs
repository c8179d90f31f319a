/*
 * Comparison operators a filter condition applies, 0 to 6 with display names. Is is the only
 * member with a non-empty Description, and IsNot and DoesNotContain are the negated forms of Is
 * and Contains.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum FilterMatchType
    {
        [EnumDescription(Name = "Is", Description = "Exactly")] Is = 0,
        [EnumDescription(Name = "Is Not", Description = "")] IsNot = 1,
        [EnumDescription(Name = "Contains", Description = "")] Contains = 2,
        [EnumDescription(Name = "Does Not Contain", Description = "")] DoesNotContain = 3,
        [EnumDescription(Name = "Begins With", Description = "")] BeginsWith = 4,
        [EnumDescription(Name = "Ends With", Description = "")] EndsWith = 5,
        [EnumDescription(Name = "Range", Description = "")] Range = 6
    }
}
