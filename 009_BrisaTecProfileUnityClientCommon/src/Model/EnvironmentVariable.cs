/*
 * Pairs a variable name with its value string and a VariableType selector; no validation is
 * applied to either string.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class EnvironmentVariable
    {
        #region Ctors

        public EnvironmentVariable() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual string Variable { get; set; }

        public virtual string Value { get; set; }

        public virtual EnvironmentVariableType VariableType { get; set; }

        #endregion
    }
}
