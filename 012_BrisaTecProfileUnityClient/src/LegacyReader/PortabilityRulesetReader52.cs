/*
 * Builds portability rulesets by reading the id, rule_type, operation, scope_folder and path keys
 * through Pieces and matching them by position. The first id entry lists one id per ruleset, and
 * the i-th entry of every other key holds that ruleset's rules, column by column. The list is only
 * returned, because this Parse never calls AddToConfig.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class PortabilityRulesetReader52 : ModuleReaderSimpleBase<PortabilityRuleset> {
        public PortabilityRulesetReader52(string[] configFileLines, Configuration configuration)
            : base("scriptstart_ruleset", 0, configFileLines, configuration) { }

        public override List<PortabilityRuleset> Parse() {
            List<string[]> ids = Pieces("id");
            List<string[]> types = Pieces("rule_type");
            List<string[]> ops = Pieces("operation");
            List<string[]> scopes = Pieces("scope_folder");
            List<string[]> paths = Pieces("path");

            // With no id line, or an id line with no items, there are no rulesets, so the other
            // keys are never indexed.
            if (ids.Count == 0 || ids[0].Length == 0) return new List<PortabilityRuleset>();

            List<PortabilityRuleset> rulesets = new List<PortabilityRuleset>();

            // Every other key needs an entry per id, and each entry needs as many items as its
            // rule_type entry, since j walks all four in step.
            for (int i = 0; i < ids[0].Length; i++) {
                string id = ids[0][i];
                string[] setType = types[i];
                string[] setOp = ops[i];
                string[] setScope = scopes[i];
                string[] setPath = paths[i];

                PortabilityRuleset ruleset = new PortabilityRuleset();
                ruleset.Id = id;
                rulesets.Add(ruleset);

                for (int j = 0; j < setType.Length; j++) {
                    string type = setType[j];
                    string op = setOp[j];
                    string scope = setScope[j];
                    string path = setPath[j];

                    // Type "0" makes a registry rule and type "1" makes a filesystem rule; any
                    // other type value adds nothing to the ruleset.
                    if (type == "0") {
                        RegistryRule rule = new RegistryRule();
                        rule.Operation = GetEnum<RuleOperationType>(op);
                        rule.Scope = GetEnum<RegistryScopeType>(scope);
                        rule.Path = path;
                        // A leading hive name moves into Hive: "HKCU\Software\X" becomes Path
                        // "Software\X" with CurrentUser. A path with neither prefix stays whole,
                        // and Hive keeps its default.
                        if (rule.Path.StartsWith("HKLM\\")) {
                            rule.Path = rule.Path.Substring("HKLM\\".Length);
                            rule.Hive = PortabilityRegistryHiveType.LocalMachine;
                        } else if (rule.Path.StartsWith("HKCU\\")) {
                            rule.Path = rule.Path.Substring("HKCU\\".Length);
                            rule.Hive = PortabilityRegistryHiveType.CurrentUser;
                        }

                        ruleset.RegistryRules.Add(rule);
                    } else if (type == "1") {
                        FilesystemRule rule = new FilesystemRule();
                        rule.Operation = GetEnum<RuleOperationType>(op);
                        // Include and Exclude are swapped for filesystem rules, so a stored
                        // Include is read as Exclude; other operations pass through unchanged.
                        if (rule.Operation == RuleOperationType.Include) {
                            rule.Operation = RuleOperationType.Exclude;
                        } else if (rule.Operation == RuleOperationType.Exclude) {
                            rule.Operation = RuleOperationType.Include;
                        }

                        rule.Folder = GetEnum<FilesystemFolderType>(scope);
                        rule.Path = path;

                        ruleset.FilesystemRules.Add(rule);
                    }
                }
            }

            return rulesets;
        }
    }
}
