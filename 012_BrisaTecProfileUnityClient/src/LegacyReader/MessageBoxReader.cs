using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the "scriptstart_message" section, with 12 fields per row, into MessageBox items.
    /// </summary>
    internal class MessageBoxReader : ModuleReaderSimpleBase<Common.Model.MessageBox>
    {
        public MessageBoxReader(string[] configFileLines, Common.Model.Configuration configuration)
            : base("scriptstart_message", 12, configFileLines, configuration)
        {
        }

        /// <summary>
        /// The schedule fields are read in sequence; SpecificDate may be null when the field
        /// carries no date.
        /// </summary>
        protected override Common.Model.MessageBox ArrayToObject(string[] array)
        {
            var i = new Common.Model.MessageBox();

            int c = -1;
            i.Filter = GetFilter(array[++c]);
            i.WindowTitle = array[++c];
            i.Message = array[++c];
            i.Style = GetEnum<Common.Model.MessageBoxStyleType>(array[++c]);
            i.Timeout = GetInt32(array[++c]);
            i.Schedule = GetEnum<Common.Model.ScheduleType>(array[++c]);
            i.DayOfWeek = GetEnum<Common.Model.ScheduleDayOfWeekType>(array[++c]);
            i.DayOfMonth = GetEnum<Common.Model.ScheduleDayOfMonthType>(array[++c]);
            i.SpecificDate = GetDateTimeNullable(array[++c]);
            i.Frequency = GetEnum<Common.Model.RunTimeFrequencyType>(array[++c]);
            i.Uid = array[++c];
            i.TrackingPath = array[++c];

            return i;
        }

        /// <summary>
        /// Replaces the configuration's message list with the parsed items.
        /// </summary>
        protected override void AddToConfig(List<Common.Model.MessageBox> items)
        {
            Configuration.MessageBoxes = items;
        }
    }
}
