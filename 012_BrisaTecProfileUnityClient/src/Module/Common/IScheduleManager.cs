/*
 * Declares schedule and frequency checks that return whether to run, plus reading and writing a
 * tracking file identified by frequency, tracking path and uid.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System;

namespace BrisaTec.ProfileUnity.Client.Module.Common
{
    internal interface IScheduleManager
    {
        /// <summary>
        /// The current time arrives as nowDateTime, and scheduleDateTime is nullable, so a schedule
        /// may have no date set.
        /// </summary>
        bool ScheduleSaysRun(ScheduleType schedule, ScheduleDayOfWeekType dayOfWeek,
                             ScheduleDayOfMonthType dayOfMonth, DateTime? scheduleDateTime, DateTime nowDateTime);
        bool FrequencySaysRun(RunTimeFrequencyType frequency, string trackingPath, string uid, DateTime nowDateTime);
        DateTime? ReadTrackingFile(RunTimeFrequencyType frequency, string trackingPath, string uid);
        void WriteTrackingFile(RunTimeFrequencyType frequency, string trackingPath, string uid, DateTime nowDateTime);
    }
}
