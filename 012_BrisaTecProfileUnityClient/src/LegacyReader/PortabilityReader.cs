/*
 * Reads portability settings and rulesets from the legacy config lines and pairs them up. Rulesets
 * come from one reader. Settings come from the first reader in a fixed chain whose
 * IsCorrectVersion check accepts the file, starting with 685 and ending with 52. Each setting is
 * matched to the ruleset with its Id, and its Id is then reset to "0". Settings left without a
 * ruleset are logged through the passed log manager and removed, and the list is stored in
 * Configuration.PortabilitySettings and returned.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class PortabilityReader : ModuleReaderBase
    {
        public PortabilityReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration)
        {
        }

        public List<PortabilitySetting> Parse(ILogManager logManager)
        {
            // Rulesets are parsed first so that each setting can be matched to one in the loop
            // below.
            var portabilityRulesets = new PortabilityRulesetReader52(ConfigFileLines, Configuration).Parse();

            List<PortabilitySetting> portabilitySettings = null;

            var portabilitySettingReader685 = new PortabilitySettingReader685(ConfigFileLines, Configuration);
            // The first reader whose IsCorrectVersion returns true does the parsing, and later
            // ones are not tried. If none accepts the file, portabilitySettings stays null.
            if (portabilitySettingReader685.IsCorrectVersion())
                portabilitySettings = portabilitySettingReader685.Parse();
            else
            {
                var portabilitySettingReader658 = new PortabilitySettingReader658(ConfigFileLines, Configuration);
                if (portabilitySettingReader658.IsCorrectVersion())
                    portabilitySettings = portabilitySettingReader658.Parse();
                else
                {
                    var portabilitySettingReader656 = new PortabilitySettingReader655(ConfigFileLines, Configuration);
                    if (portabilitySettingReader656.IsCorrectVersion())
                        portabilitySettings = portabilitySettingReader656.Parse();
                    else
                    {
                        var portabilitySettingReader65 = new PortabilitySettingReader65(ConfigFileLines, Configuration);
                        if (portabilitySettingReader65.IsCorrectVersion())
                            portabilitySettings = portabilitySettingReader65.Parse();
                        else
                        {
                            var portabilitySettingReader60 = new PortabilitySettingReader60(ConfigFileLines, Configuration);
                            if (portabilitySettingReader60.IsCorrectVersion())
                                portabilitySettings = portabilitySettingReader60.Parse();
                            else
                            {
                                var portabilitySettingReader573 = new PortabilitySettingReader57(ConfigFileLines, Configuration);
                                if (portabilitySettingReader573.IsCorrectVersion())
                                    portabilitySettings = portabilitySettingReader573.Parse();
                                else
                                {
                                    var portabilitySettingReader5516 = new PortabilitySettingReader551637(ConfigFileLines, Configuration);
                                    if (portabilitySettingReader5516.IsCorrectVersion())
                                        portabilitySettings = portabilitySettingReader5516.Parse();
                                    else
                                    {
                                        var portabilitySettingReader52 = new PortabilitySettingReader52(ConfigFileLines, Configuration);
                                        if (portabilitySettingReader52.IsCorrectVersion())
                                            portabilitySettings = portabilitySettingReader52.Parse();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // With no accepting reader the result is an empty list rather than null, so the loop
            // below and the caller always get a list.
            if (portabilitySettings == null)
                portabilitySettings = new List<PortabilitySetting>();

            Configuration.PortabilitySettings = portabilitySettings;

            var badSettings = new List<PortabilitySetting>();
            for (var index = 0; index < portabilitySettings.Count; index++)
            {
                // Matches on the setting's original Id, so it must run before the next line
                // overwrites the Id. With no match FirstOrDefault gives null.
                portabilitySettings[index].PortabilityRuleset = portabilityRulesets.FirstOrDefault(ruleset => ruleset.Id == portabilitySettings[index].Id);

                // forcing of global because ids could be set on a global ruleset
                // which is currenty flat, vs direct. This may change in future versions.
                portabilitySettings[index].Id = "0";

                // Bad settings are collected here and removed after the loop, because removing
                // them inside it would shift the indexes the loop walks.
                if (portabilitySettings[index].PortabilityRuleset == null)
                {
                    logManager.WriteError($"portabilitySettings[{index}].{portabilitySettings[index].Uid} does not have a portability ruleset, and will be removed");
                    badSettings.Add(portabilitySettings[index]);
                }
            }

            badSettings.ForEach(x => portabilitySettings.Remove(x));

            return portabilitySettings;
        }
    }
}
