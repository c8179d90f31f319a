/*
 * Builds the Filter list from the legacy filter section and stores it in Configuration.Filters as
 * well as returning it. The id and aggregate lines hold one piece per filter, while the name,
 * type, match and value sections hold one line per filter, whose pieces are that filter's
 * conditions. A first pass creates each filter with its rules and flags and decrypts any secret
 * assigned to it. A second pass lends the first decrypted Azure settings to filters that have
 * Azure group rules but no secret of their own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Common.Model;
using LW.Public.Extensions;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class FilterReader : ModuleReaderSimpleBase<Filter>
    {
        public FilterReader(string[] configFileLines, Configuration configuration)
            : base("scriptstart_filter", 0, configFileLines, configuration)
        {
        }

        public override List<Filter> Parse()
        {
            var filters = new List<Filter>();

            var sectionId = Pieces("$scriptstart_filter_id", SectionLines);
            var sectionRuleAggregate = Pieces("$scriptstart_filter_aggregate", SectionLines);

            // Without both an id line and an aggregate line no filter can be built, so an empty
            // list is returned and Configuration.Filters is left untouched.
            if (sectionId.Count == 0 || sectionRuleAggregate.Count == 0)
                return new List<Filter>();

            var idLine = sectionId[0];
            var ruleAggregateLine = sectionRuleAggregate[0];
            if (idLine.Length == 0 || idLine.Length == 0)
                return new List<Filter>();

            var sectionType = Pieces("$scriptstart_filter_type", SectionLines);
            var sectionMatch = Pieces("$scriptstart_filter_match", SectionLines);
            var sectionValue = CommaSeparatedPieces("$scriptstart_filter_value", SectionLines);
            var sectionName = Pieces("$scriptstart_filter_name", SectionLines);
            IDictionary<int, string[]> sectionAzureSecrets = PiecesIndexed("$scriptstart_filter_secret", SectionLines, out var secretsListAsDefault);

            IAzureGraphSettingsBuilder azureSettingsGraphBuilder = null;

            // The id line sets how many filters exist, and every other per-filter collection is
            // read at parentIndex.
            for (var parentIndex = 0; parentIndex < idLine.Length; ++parentIndex)
            {
                var filter = new Filter();
                if (parentIndex < sectionName.Count())
                    filter.Name = sectionName[parentIndex].FirstOrDefault();

                int filterId;
                // Numeric ids are one-based in the file and stored zero-based, so "3" becomes "2",
                // while any other text is kept as it is. GetFilter applies the same shift when it
                // resolves references.
                if (int.TryParse(idLine[parentIndex], out filterId))
                    filter.Id = (filterId - 1).ToString(CultureInfo.InvariantCulture);
                else
                    filter.Id = idLine[parentIndex];

                filter.RuleAggregate = GetEnum<FilterRuleAggregateType>(ruleAggregateLine[parentIndex]);

                // With an unindexed secret line (secretsListAsDefault) the predicate below is true
                // for every entry, so the first entry the dictionary yields serves every filter.
                // Otherwise only the entry keyed by this filter's position is used.
                if (secretsListAsDefault || sectionAzureSecrets.ContainsKey(parentIndex))
                {
                    KeyValuePair<int, string[]> secretLine = sectionAzureSecrets.FirstOrDefault(x => secretsListAsDefault || x.Key == parentIndex);
                    if (secretLine.Value != null)
                        filter.AzureSettingsGraphBuilder = DecryptAzureGraphSettingsBuilder(secretLine.Value.FirstOrDefault());
                    if (azureSettingsGraphBuilder == null && filter.AzureSettingsGraphBuilder != null)
                        azureSettingsGraphBuilder = filter.AzureSettingsGraphBuilder;
                }

                var typeLine = sectionType[parentIndex];
                var matchLine = sectionMatch[parentIndex];
                var valueLine = sectionValue[parentIndex];

                // Type, match and value are read at the same position, so the i-th condition of a
                // filter spans all three lines.
                for (var index = 0; index < typeLine.Length; ++index)
                {
                    var type = GetInt32(typeLine[index]);
                    var match = GetInt32(matchLine[index]);
                    var value = valueLine[index];

                    // ConvertToCurrent maps the stored number to an enum value, and the runtime
                    // type of that value picks the branch. A condition type adds a rule, each of
                    // the four flag types is ORed into the filter, and any other result is
                    // dropped.
                    var enumFilterValue = type.ConvertToCurrent();
                    if (enumFilterValue is FilterConditionType)
                    {
                        var filterRule = new FilterRule();
                        filter.FilterRules.Add(filterRule);

                        filterRule.ConditionType = (FilterConditionType) enumFilterValue;
                        filterRule.MatchType = (FilterMatchType) match;

                        // Azure group values are stored as the tenant id, a pipe and the group
                        // value: tenant "t1" and value "g" give "t1|g".
                        if (filterRule.ConditionType == FilterConditionType.AzureGroupMembership && filter.AzureSettingsGraphBuilder != null)
                            value = $"{filter.AzureSettingsGraphBuilder.TenantId}|{value}";

                        filterRule.Value = value;
                    }
                    else if (enumFilterValue is MachineClassFlag)
                        filter.MachineClasses |= (MachineClassFlag) enumFilterValue;
                    else if (enumFilterValue is OperatingSystemFlag)
                        filter.OperatingSystems |= (OperatingSystemFlag) enumFilterValue;
                    else if (enumFilterValue is ConnectionFlag)
                        filter.Connections |= (ConnectionFlag) enumFilterValue;
                    else if (enumFilterValue is SystemEventFlag)
                        filter.SystemEvents |= (SystemEventFlag) enumFilterValue;
                }

                filters.Add(filter);
            }

            // A filter with Azure group rules but no credentials of its own takes the tenant
            // prefix and the builder remembered from the first pass.
            foreach (var filter in filters)
            {
                var updateSettingsBuilder = false;
                foreach (var rule in filter.FilterRules)
                {
                    // Without credentials on any filter the rule stays as it is, and the reader
                    // reports the filter's missing filter_secret.
                    if (rule.ConditionType == FilterConditionType.AzureGroupMembership && filter.AzureSettingsGraphBuilder == null && azureSettingsGraphBuilder != null)
                    {
                        rule.Value = $"{azureSettingsGraphBuilder.TenantId}|{rule.Value}";
                        updateSettingsBuilder = true;
                    }
                }

                // The builder is attached only when at least one rule was rewritten, so filters
                // without Azure group rules keep a null builder.
                if (updateSettingsBuilder)
                    filter.AzureSettingsGraphBuilder = azureSettingsGraphBuilder;
            }

            // GetFilter resolves references through Configuration.Filters, so other readers see
            // these filters only after this assignment.
            Configuration.Filters = filters;

            return filters;
        }

        /// <summary>
        /// Decrypts the secret with AesDecrypt and reads tenantId, clientId, clientSecret and
        /// cloudType from the JSON. A missing or null cloudType falls back to the enum's default.
        /// </summary>
        private IAzureGraphSettingsBuilder DecryptAzureGraphSettingsBuilder(string secretsEncrypted)
        {
            var info = JsonConvert.DeserializeObject<dynamic>(StringExtensions.AesDecrypt(secretsEncrypted));
            var tenantId = (string) info.tenantId;
            var clientId = (string) info.clientId;
            var clientSecret = (string) info.clientSecret;
            AzureEntraCloudType cloudType = info.cloudType ?? default(AzureEntraCloudType);

            return new AzureGraphSettingsBuilder(clientId, tenantId, clientSecret, cloudType);
        }
    }
}
