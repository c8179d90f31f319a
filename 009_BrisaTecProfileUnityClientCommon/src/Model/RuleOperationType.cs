using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// An enumerated data type for the operation action to perform on a Rule.
    /// </summary>
    public enum RuleOperationType
    {
        /// <summary>
        /// The merge the rule with any other existing rule (entry) for the same key, value or path is handled as follows:
        /// If the rule is to exclude the entry, all prior entries for the same key, value or path are removed before the rule is appended for processing/exclusion.
        /// All other rule types are combined with prior rules for the purpose of processing the data for the first key, value or path of a series that match the rule. 
        /// The data affected by the rule process will be the union of all rules defined in the series.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Merge", Description = "")]
        Merge = 0,

        /// <summary>
        /// Any existing rule (entry) for the same key, value or path is discarded and the rule is used in place of the prior.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Replace", Description = "")]
        Replace = 1,

        /// <summary>
        /// The rule is added to the series but marked for exclusion.  All value types are handled for the item also meaning branch keys match the name of the key and branch the tree
        /// and folder paths match everything in the folder and every folder beneath it.  When the exclusion is for a Portability action of Delete, the settings will never be 
        /// available for use again because they'll have been physically deleted.  This can be used to prevent the conflicting overlapping rules of the same name that are marked for
        /// different values or created to exclude a portion of something where the root is included but a sub item under it should not.  This essentially
        /// is used to remove items from path and key names from series that are to be processed.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Exclude", Description = "")]
        Exclude = 2,
        // Members the client code names (settled from its uses).
        Copy = 3,
        Include = 4,
        Read = 5,
        Required = 6,
        Save = 7
    }
}
