/*
 * Chooses when an Outlook delete rule applies: no change, always, never, or on one weekday, each
 * with an EnumDescription display name.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum OutlookDeleteRuleType
    {
        [EnumDescription(Name = "No Change", Description = "")]
        NoChange = 0,
        [EnumDescription(Name = "Always", Description = "")]
        Always = 1,
        [EnumDescription(Name = "Never", Description = "")]
        Never = 2,
        /// <summary>
        /// The weekday members run from 3 to 9, each three above the matching System.DayOfWeek
        /// value; for example, OnWednesday (6) pairs with DayOfWeek.Wednesday (3).
        /// </summary>
        [EnumDescription(Name = "On Sunday", Description = "")]
        OnSunday = 3,
        [EnumDescription(Name = "On Monday", Description = "")]
        OnMonday = 4,
        [EnumDescription(Name = "On Tuesday", Description = "")]
        OnTuesday = 5,
        [EnumDescription(Name = "On Wednesday", Description = "")]
        OnWednesday = 6,
        [EnumDescription(Name = "On Thursday", Description = "")]
        OnThursday = 7,
        [EnumDescription(Name = "On Friday", Description = "")]
        OnFriday = 8,
        [EnumDescription(Name = "On Saturday", Description = "")]
        OnSaturday = 9
    }
}
