/*
 * Serializable filter definition: an Id and Name, a rule-aggregate selector, a list of FilterRule
 * items and four flag-typed selectors. The constructor creates an empty FilterRules list so it can
 * be enumerated at once, while AzureSettingsGraphBuilder stays null until set.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    using System;
    using System.Collections.Generic;

    using BrisaTec.ProfileUnity.AzureCommon;

    [Serializable]
    public class Filter
    {
        #region Ctors

        public Filter()
        {
            this.FilterRules = new List<FilterRule>();
        }

        #endregion

        #region Properties

        public virtual string Id { get; set; }

        public virtual string Name { get; set; }

        public virtual FilterRuleAggregateType RuleAggregate { get; set; }

        public virtual IList<FilterRule> FilterRules { get; set; }

        public virtual MachineClassFlag MachineClasses { get; set; }

        public virtual SystemEventFlag SystemEvents { get; set; }

        public virtual OperatingSystemFlag OperatingSystems { get; set; }

        public virtual ConnectionFlag Connections { get; set; }

        public virtual IAzureGraphSettingsBuilder AzureSettingsGraphBuilder { get; set; }

        #endregion
    }
}
