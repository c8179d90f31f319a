/*
 * Holds one alias definition as data: its type, name, name format and the simple or advanced
 * source field selectors.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class UserDefinedAlias
    {
        #region Ctors

        public UserDefinedAlias() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual UserDefinedAliasType AliasType { get; set; }

        public virtual string AliasName { get; set; }

        public virtual UserDefinedAliasNameFormatType NameFormat { get; set; }

        public virtual UserDefinedAliasSimpleFieldType SimpleAliasField { get; set; }

        public virtual UserDefinedAliasAdvancedFieldType AdvancedAliasField { get; set; }

        /// <summary>
        /// SubstringBegin and SubstringEnd are plain ints, 0 when unset, with no ordering or range
        /// check here; this flag is not linked to them in this class.
        /// </summary>
        public virtual bool SpecifySubstring { get; set; }

        public virtual int SubstringBegin { get; set; }

        public virtual int SubstringEnd { get; set; }

        #endregion
    }
}
