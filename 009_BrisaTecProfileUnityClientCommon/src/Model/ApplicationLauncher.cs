/*
 * Holds one launcher entry as plain data: a Filespec and Arguments command line, timing and
 * schedule selectors, an optional SpecificDate and tracking fields. Every property is a virtual
 * auto-property and the empty constructor sets nothing, so strings and Filter stay null, enums
 * hold their zero value and SpecificDate stays null until assigned.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class ApplicationLauncher
    {
        #region Ctors

        public ApplicationLauncher() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual string Filespec { get; set; }

        public virtual string Arguments { get; set; }

        public virtual AppLauncherTimingType Timing { get; set; }

        public virtual bool HideProgress { get; set; }

        public virtual bool RunAsync { get; set; }

        public virtual ScheduleType Schedule { get; set; }

        public virtual ScheduleDayOfWeekType DayOfWeek { get; set; }

        public virtual ScheduleDayOfMonthType DayOfMonth { get; set; }

        public virtual DateTime? SpecificDate { get; set; }

        public virtual RunTimeFrequencyType Frequency { get; set; }

        public virtual string Uid { get; set; }

        public virtual string TrackingPath { get; set; }

        public virtual bool Deelevate { get; set; }

        #endregion


    }
}
