/*
 * Lists the seven weekdays, Sunday at 0 through Saturday at 6, each tagged with an EnumDescription
 * whose Name is the weekday's name.
 */
using System.ComponentModel;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ScheduleDayOfWeekType
    /// </summary>
    public enum ScheduleDayOfWeekType
    {
        /// <summary>
        /// This numbering matches System.DayOfWeek, so an integer cast between the two types maps
        /// each day to the same day.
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
        Saturday = 6
    }
}
