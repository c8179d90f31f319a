/*
 * Maps each row of the "scriptstart_profile_cleanup" section to a ProfileCleanup and stores the
 * list on Configuration.ProfileCleanups.
 */
using System;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class ProfileCleanupReader : ModuleReaderSimpleBase<ProfileCleanup>
    {
        public ProfileCleanupReader(string[] configFileLines, Configuration configuration) : base("scriptstart_profile_cleanup", 4, configFileLines, configuration) { }

        /// <summary>
        /// Reads filter, schedule, day of week and day of month from indices 0 to 3; both day
        /// fields are parsed for every row, whatever the schedule value.
        /// </summary>
        protected override ProfileCleanup ArrayToObject(string[] array)
        {
            var obj = new ProfileCleanup();

            var offset = -1;

            obj.Filter = GetFilter(array[++offset]);
            obj.Schedule = GetEnum<ProfileCleanupScheduleType>(array[++offset]);
            obj.DayOfWeek = GetEnum<ScheduleDayOfWeekType>(array[++offset]);
            obj.DayOfMonth = GetEnum<ScheduleDayOfMonthType>(array[++offset]);

            return obj;
        }

        /// <summary>
        /// Replaces any list already on the configuration rather than merging into it.
        /// </summary>
        protected override void AddToConfig(System.Collections.Generic.List<ProfileCleanup> items)
        {
            Configuration.ProfileCleanups = items;
        }
    }
}
