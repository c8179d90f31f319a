/*
 * Defines a message shown under a Filter, with title, text, style and timeout, plus scheduling
 * fields and Uid and TrackingPath strings.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class MessageBox
    {
        public virtual Filter Filter { get; set; }

        public virtual string WindowTitle { get; set; }

        public virtual string Message { get; set; }

        public virtual MessageBoxStyleType Style { get; set; }

        public virtual int Timeout { get; set; }

        public virtual ScheduleType Schedule { get; set; }

        public virtual ScheduleDayOfWeekType DayOfWeek { get; set; }

        public virtual ScheduleDayOfMonthType DayOfMonth { get; set; }

        /// <summary>
        /// Nullable, so a message may carry no specific date; the other schedule fields are
        /// non-nullable enums.
        /// </summary>
        public virtual DateTime? SpecificDate { get; set; }

        public virtual RunTimeFrequencyType Frequency { get; set; }

        public virtual string Uid { get; set; }

        public virtual string TrackingPath { get; set; }
    }
}
