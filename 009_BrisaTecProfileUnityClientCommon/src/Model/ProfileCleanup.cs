/*
 * Holds a schedule selector with day-of-week and day-of-month selectors; all three enums are
 * zero-valued when unset.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class ProfileCleanup
    {
        #region Ctors

        public ProfileCleanup() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual ProfileCleanupScheduleType Schedule { get; set; }

        public virtual ScheduleDayOfWeekType DayOfWeek { get; set; }

        public virtual ScheduleDayOfMonthType DayOfMonth { get; set; }

        #endregion
    }
}
