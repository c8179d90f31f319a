/*
 * Serializable triple of condition selector, match selector and comparison Value string, with no
 * behavior of its own.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    [Serializable]
    public class FilterRule
    {
        #region Properties

        public virtual FilterConditionType ConditionType { get; set; }

        public virtual FilterMatchType MatchType { get; set; }

        public virtual string Value { get; set; }

        #endregion
    }

}
