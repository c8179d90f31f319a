/*
 * Converts eleven-entry records of the "scriptstart_office" section into OfficeOption objects and
 * stores the list as Configuration.OfficeOptions. After the filter and two plain strings, the
 * remaining eight entries are all OptionRuleType values, so moving a column silently assigns a
 * rule to the wrong option instead of failing.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class OfficeOptionReader : ModuleReaderSimpleBase<Client.Common.Model.OfficeOption>
    {
        public OfficeOptionReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_office", 11, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.OfficeOption ArrayToObject(string[] array)
        {
            var o = new Client.Common.Model.OfficeOption();

            // Index 0 is Filter, 1 UserName and 2 Initials; indices 3 to 10 map in order from
            // PersonalizedMenus to ShowStatusWhenCopying.
            int c = -1;
            o.Filter = GetFilter(array[++c]);
            o.UserName = array[++c];
            o.Initials = array[++c];
            // Each of these eight lines uses the same GetEnum<OptionRuleType> call, so only the
            // order of the lines ties a column to its property.
            o.PersonalizedMenus = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.StartupDialogs = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.CustomerFeedback = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.LanguageBar = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.ShowOfficeClipboard = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.CollectWithoutShowingOfficeClipboard = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.ShowOfficeClipboardIcon = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            o.ShowStatusWhenCopying = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);

            return o;
        }

        protected override void AddToConfig(List<Client.Common.Model.OfficeOption> items)
        {
            // Overwrites Configuration.OfficeOptions with the parsed list.
            Configuration.OfficeOptions = items;
        }
    }
}
