using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the "scriptstart_outlook" section; each row must supply 18 fields.
    /// </summary>
    internal class OutlookReader : ModuleReaderSimpleBase<Common.Model.Outlook>
    {
        public OutlookReader(string[] configFileLines, Common.Model.Configuration configuration)
            : base("scriptstart_outlook", 18, configFileLines, configuration)
        {
        }

        /// <summary>
        /// Each interval is read straight after the option it belongs to: minutes after
        /// AutoSaveUnsent and days after AutoArchive. The last field is the archive path.
        /// </summary>
        protected override Common.Model.Outlook ArrayToObject(string[] array)
        {
            var o = new Common.Model.Outlook();

            int c = -1;
            o.Filter = GetFilter(array[++c]);
            o.WarnBeforePermDelete = GetEnum<Common.Model.OptionRuleType>(array[++c]);
            o.EmptyDeleted = GetEnum<Common.Model.OutlookDeleteRuleType>(array[++c]);
            o.RemoveExtraLinesInPlain = GetEnum<Common.Model.OptionRuleType>(array[++c]);
            o.SaveCopyToSentItems = GetEnum<Common.Model.OptionRuleType>(array[++c]);
            o.AutoSaveUnsent = GetEnum<Common.Model.OptionRuleType>(array[++c]);
            o.AutoSaveUnsentIntervalInMinutes = GetInt32(array[++c]);
            o.MessageFormat = GetEnum<Common.Model.OutlookMessageFormatType>(array[++c]);
            o.UseWordAsEditor = GetEnum<Common.Model.OptionRuleType>(array[++c]);
            o.PromptForProfile = GetEnum<Common.Model.OptionRuleType>(array[++c]);
            o.AutoArchive = GetEnum<Common.Model.OptionRuleType>(array[++c]);
            o.AutoArchiveIntervalInDays = GetInt32(array[++c]);
            o.PromptBeforeAutoArchive = GetBool(array[++c]);
            o.DeleteExpiredItems = GetBool(array[++c]);
            o.AutoArchiveFullPath = array[++c];

            return o;
        }

        /// <summary>
        /// Replaces the configuration's Outlook list with the parsed items.
        /// </summary>
        protected override void AddToConfig(List<Common.Model.Outlook> items)
        {
            Configuration.Outlooks = items;
        }
    }
}
