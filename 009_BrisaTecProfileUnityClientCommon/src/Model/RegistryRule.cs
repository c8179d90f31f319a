/*
 * Serializable registry rule of operation, scope, hive and path, with a copy and a one-line dump.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    [Serializable]
    public class RegistryRule
    {
        #region Properties

        public virtual RuleOperationType Operation { get; set; }

        public virtual RegistryScopeType Scope { get; set; }

        public virtual PortabilityRegistryHiveType Hive { get; set; }

        public virtual string Path { get; set; }

        public RegistryRule Clone()
        {
            // Member-wise copy; all four members are values or immutable strings.
            var clone = new RegistryRule
            {
                Operation = Operation,
                Scope = Scope,
                Hive = Hive,
                Path = Path
            };

            return clone;
        }

        public string Print()
        {
            // Same six-space indent as filesystem rules, with scope and hive between operation and
            // path.
            return $"      {Operation} {Scope} {Hive} {Path}";
        }

        #endregion
    }
}
