namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represeting the different kinds of types of schedule behaviors for profile cleanup
    /// </summary>
    public enum ProfileCleanupScheduleType
    {
        /// <summary>
        /// Zero is Every Logoff. Weekly and monthly schedules need a day chosen elsewhere, as their
        /// display names trail off.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Every Logoff", Description = "")]
        EveryLogoff = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Weekly on", Description = "")]
        WeeklyOn = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Monthly on Day", Description = "")]
        MonthlyOnDay = 2
    }
}
