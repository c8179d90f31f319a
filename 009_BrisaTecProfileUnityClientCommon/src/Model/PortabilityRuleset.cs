/*
 * Serializable container for one ruleset Id and two rule lists, with a deep copy and an indented
 * text dump. The constructor makes both lists empty, and Clone and Print both walk them, so a list
 * replaced with null makes Clone throw ArgumentNullException from Select and Print throw
 * NullReferenceException.
 */
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class PortabilityRuleset
    {
        #region Ctors

        public PortabilityRuleset()
        {
            RegistryRules = new List<RegistryRule>();
            FilesystemRules = new List<FilesystemRule>();
        }

        #endregion

        #region Properties

        public virtual string Id { get; set; }

        public virtual IList<RegistryRule> RegistryRules { get; set; }

        public virtual IList<FilesystemRule> FilesystemRules { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Each rule is copied through its own Clone into a new List, so edits to the copy leave
        /// the source untouched; a null rule entry throws NullReferenceException.
        /// </summary>
        public PortabilityRuleset Clone()
        {
            var clone = new PortabilityRuleset
            {
                Id = Id,
                RegistryRules = RegistryRules.Select(x => x.Clone()).ToList(),
                FilesystemRules = FilesystemRules.Select(x => x.Clone()).ToList()
            };

            return clone;
        }

        public string Print()
        {
            // Filesystem rules print before registry rules; e.g. Id A with one filesystem rule and
            // no registry rules yields four lines, ending with the bare RegistryRules header.
            var builder = new StringBuilder();
            builder.AppendLine("   Id: " + Id);
            builder.AppendLine("   FilesystemRules:");

            foreach (var rule in FilesystemRules)
            {
                builder.AppendLine(rule.Print());
            }

            builder.AppendLine("   RegistryRules:");

            foreach (var rule in RegistryRules)
            {
                builder.AppendLine(rule.Print());
            }

            return builder.ToString();
        }

        #endregion
    }
}
