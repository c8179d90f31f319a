/*
 * Lists choices for when Outlook settings are deleted: no change, always, never, or on one
 * weekday. Values run from 0 to 9 without gaps.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type of the different behaviors (rules) for deleting Microsoft Office Outlook settings
    /// </summary>
    public enum OutlookDeleteRuleType
    {
        /// <summary>
        /// NoChange is 0, so a field that is never assigned holds NoChange.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "No Change", Description = "")]
        NoChange = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Always", Description = "")]
        Always = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Never", Description = "")]
        Never = 2,

        /// <summary>
        /// The weekday entries run from Sunday to Saturday as 3 to 9. Subtracting 3 gives 0 for
        /// Sunday through 6 for Saturday, the same order as System.DayOfWeek. For example,
        /// OnWednesday is 6 - 3 = 3, which is DayOfWeek.Wednesday.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Sunday", Description = "")]
        OnSunday = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Monday", Description = "")]
        OnMonday = 4,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Tuesday", Description = "")]
        OnTuesday = 5,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Wednesday", Description = "")]
        OnWednesday = 6,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Thursday", Description = "")]
        OnThursday = 7,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Friday", Description = "")]
        OnFriday = 8,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Saturday", Description = "")]
        OnSaturday = 9
    }
}
