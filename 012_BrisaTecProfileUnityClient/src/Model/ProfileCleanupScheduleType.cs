/*
 * When profile cleanup runs: at every logoff, weekly on a chosen day, or monthly on a chosen day.
 * EveryLogoff is 0, the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum ProfileCleanupScheduleType
    {
        [EnumDescription(Name = "Every Logoff", Description = "")]
        EveryLogoff = 0,
        [EnumDescription(Name = "Weekly on", Description = "")]
        WeeklyOn = 1,
        [EnumDescription(Name = "Monthly on Day", Description = "")]
        MonthlyOnDay = 2,
    }
}
