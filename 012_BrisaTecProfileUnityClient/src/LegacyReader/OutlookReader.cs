/*
 * Builds Outlook option objects from the "scriptstart_outlook" section and stores them as
 * Configuration.Outlooks. Records mix OptionRuleType rules, two Outlook-specific enums, two
 * integer intervals, two booleans and a path, each converted by position.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class OutlookReader : ModuleReaderSimpleBase<Client.Common.Model.Outlook>
    {
        /// <summary>
        /// The base receives an entry count of 18, while ArrayToObject reads fifteen entries,
        /// indices 0 to 14.
        /// </summary>
        public OutlookReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_outlook", 18, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.Outlook ArrayToObject(string[] array)
        {
            var o = new Client.Common.Model.Outlook();

            // Index 0 is Filter, 6 is AutoSaveUnsentIntervalInMinutes, 11 is
            // AutoArchiveIntervalInDays, and 14, the last one read, is AutoArchiveFullPath.
            int c = -1;
            o.Filter = GetFilter(array[++c]);
            o.WarnBeforePermDelete = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            // EmptyDeleted uses OutlookDeleteRuleType, and MessageFormat below uses
            // OutlookMessageFormatType, instead of the OptionRuleType used by the rules around
            // them.
            o.EmptyDeleted = GetEnum<Client.Common.Model.OutlookDeleteRuleType>(array[++c]);
            o.RemoveExtraLinesInPlain = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.SaveCopyToSentItems = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.AutoSaveUnsent = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            // Each interval is read with GetInt32 directly after the rule it belongs to:
            // AutoSaveUnsent here, and AutoArchive below.
            o.AutoSaveUnsentIntervalInMinutes = GetInt32(array[++c]);
            o.MessageFormat = GetEnum<Client.Common.Model.OutlookMessageFormatType>(array[++c]);
            o.UseWordAsEditor = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.PromptForProfile = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.AutoArchive = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.AutoArchiveIntervalInDays = GetInt32(array[++c]);
            // PromptBeforeAutoArchive and DeleteExpiredItems are plain booleans through GetBool,
            // unlike the OptionRuleType rules before them.
            o.PromptBeforeAutoArchive = GetBool(array[++c]);
            o.DeleteExpiredItems = GetBool(array[++c]);
            o.AutoArchiveFullPath = array[++c];

            return o;
        }

        protected override void AddToConfig(List<Client.Common.Model.Outlook> items)
        {
            // Replaces Configuration.Outlooks with the list built here.
            Configuration.Outlooks = items;
        }
    }
}
