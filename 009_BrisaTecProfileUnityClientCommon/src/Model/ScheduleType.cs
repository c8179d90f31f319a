/*
 * Names four ways a schedule can be set to run, numbered 0 to 3 in declaration order, each with an
 * EnumDescription label in Name.
 */
using System.ComponentModel;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ScheduleType
    /// </summary>
    public enum ScheduleType
    {
        [EnumDescription(Name = "Everyday", Description = "")]
        Everyday = 0,

        [EnumDescription(Name = "Weekly on", Description = "")]
        WeeklyOn = 1,

        [EnumDescription(Name = "Monthly on Day", Description = "")]
        MonthlyOnDay = 2,

        [EnumDescription(Name = "Specific Date", Description = "")]
        SpecificDate = 3
    }
}
