/*
 * Office preferences under a Filter: a user name and initials plus eight OptionRuleType choices
 * for menus, dialogs, feedback, the language bar and clipboard behaviour.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class OfficeOption
    {
        public virtual Filter Filter { get; set; }

        public virtual string UserName { get; set; }

        public virtual string Initials { get; set; }

        /// <summary>
        /// LegacyIntExtension registers OptionRuleType, so these values are remapped when converted
        /// to legacy integers, e.g. 0 becomes 2.
        /// </summary>
        public virtual OptionRuleType PersonalizedMenus { get; set; }

        public virtual OptionRuleType StartupDialogs { get; set; }

        public virtual OptionRuleType CustomerFeedback { get; set; }

        public virtual OptionRuleType LanguageBar { get; set; }

        public virtual OptionRuleType ShowOfficeClipboard { get; set; }

        public virtual OptionRuleType CollectWithoutShowingOfficeClipboard { get; set; }

        public virtual OptionRuleType ShowOfficeClipboardIcon { get; set; }

        public virtual OptionRuleType ShowStatusWhenCopying { get; set; }
    }
}
