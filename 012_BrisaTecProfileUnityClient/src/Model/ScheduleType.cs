/*
 * How often a schedule fires: every day, weekly on a day, monthly on a day, or on one specific
 * date. Everyday is 0, the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum ScheduleType
    {
        [EnumDescription(Name = "Everyday", Description = "")]
        Everyday = 0,
        [EnumDescription(Name = "Weekly on", Description = "")]
        WeeklyOn = 1,
        [EnumDescription(Name = "Monthly on Day", Description = "")]
        MonthlyOnDay = 2,
        [EnumDescription(Name = "Specific Date", Description = "")]
        SpecificDate = 3,
    }
}
