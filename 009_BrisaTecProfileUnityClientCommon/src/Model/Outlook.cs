/*
 * Outlook behaviour under a Filter, mostly OptionRuleType choices, with a delete rule, a message
 * format, two interval integers and auto-archive settings.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class Outlook
    {
        public virtual Filter Filter { get; set; }

        public virtual OptionRuleType WarnBeforePermDelete { get; set; }

        public virtual OutlookDeleteRuleType EmptyDeleted { get; set; }

        public virtual OptionRuleType RemoveExtraLinesInPlain { get; set; }

        public virtual OptionRuleType SaveCopyToSentItems { get; set; }

        public virtual OptionRuleType AutoSaveUnsent { get; set; }

        /// <summary>
        /// Minutes value that goes with AutoSaveUnsent; the class does not tie it to that rule's
        /// value or bound it.
        /// </summary>
        public virtual int AutoSaveUnsentIntervalInMinutes { get; set; }

        public virtual OutlookMessageFormatType MessageFormat { get; set; }

        public virtual OptionRuleType UseWordAsEditor { get; set; }

        public virtual OptionRuleType PromptForProfile { get; set; }

        public virtual OptionRuleType AutoArchive { get; set; }

        /// <summary>
        /// Day count for AutoArchive; like the minutes interval above, nothing here bounds it.
        /// </summary>
        public virtual int AutoArchiveIntervalInDays { get; set; }

        public virtual bool PromptBeforeAutoArchive { get; set; }

        public virtual bool DeleteExpiredItems { get; set; }

        public virtual string AutoArchiveFullPath { get; set; }
    }
}
