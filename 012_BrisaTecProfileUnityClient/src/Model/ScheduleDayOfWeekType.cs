/*
 * Weekday choices for a weekly schedule, Sunday first, with display names.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum ScheduleDayOfWeekType
    {
        /// <summary>
        /// The values 0 to 6 match System.DayOfWeek member by member, so Friday is 5 in both and a
        /// cast between the two keeps the day.
        /// </summary>
        [EnumDescription(Name = "Sunday", Description = "")]
        Sunday = 0,
        [EnumDescription(Name = "Monday", Description = "")]
        Monday = 1,
        [EnumDescription(Name = "Tuesday", Description = "")]
        Tuesday = 2,
        [EnumDescription(Name = "Wednesday", Description = "")]
        Wednesday = 3,
        [EnumDescription(Name = "Thursday", Description = "")]
        Thursday = 4,
        [EnumDescription(Name = "Friday", Description = "")]
        Friday = 5,
        [EnumDescription(Name = "Saturday", Description = "")]
        Saturday = 6,
    }
}
