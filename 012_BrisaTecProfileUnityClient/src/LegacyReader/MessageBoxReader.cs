/*
 * Reads twelve-entry records of the "scriptstart_message" section into MessageBox objects and
 * stores them as Configuration.MessageBoxes. A record carries text and style, a timeout,
 * scheduling fields and tracking fields, each converted by position.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class MessageBoxReader : ModuleReaderSimpleBase<Client.Common.Model.MessageBox>
    {
        public MessageBoxReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_message", 12, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.MessageBox ArrayToObject(string[] array)
        {
            var i = new Client.Common.Model.MessageBox();

            // Index 0 is Filter, 4 is Timeout, 5 to 7 are the schedule enums, 8 is SpecificDate,
            // and the last entry, index 11, is TrackingPath.
            int c = -1;
            i.Filter = GetFilter(array[++c]);
            i.WindowTitle = array[++c];
            i.Message = array[++c];
            i.Style = GetEnum<Client.Common.Model.MessageBoxStyleType>(array[++c]);
            i.Timeout = GetInt32(array[++c]);
            i.Schedule = GetEnum<Client.Common.Model.ScheduleType>(array[++c]);
            i.DayOfWeek = GetEnum<Client.Common.Model.ScheduleDayOfWeekType>(array[++c]);
            i.DayOfMonth = GetEnum<Client.Common.Model.ScheduleDayOfMonthType>(array[++c]);
            // SpecificDate is the only value read with GetDateTimeNullable, so a record may carry
            // no specific date.
            i.SpecificDate = GetDateTimeNullable(array[++c]);
            i.Frequency = GetEnum<Client.Common.Model.RunTimeFrequencyType>(array[++c]);
            i.Uid = array[++c];
            i.TrackingPath = array[++c];

            return i;
        }

        protected override void AddToConfig(List<Client.Common.Model.MessageBox> items)
        {
            // Assigns the list to Configuration.MessageBoxes, replacing any earlier value.
            Configuration.MessageBoxes = items;
        }
    }
}
