/*
 * Turns the Administrative Template Registry section of a configuration text file into
 * AdministrativeTemplateRegistry items and stores them on the Configuration object. Parse tries
 * two nested readers in turn. Each reader recognises its layout only by finding its exact field
 * header line among the section lines, then maps each row's field array to an object by position.
 * The first reader whose header matches does the parsing, and the resulting list, or an empty one,
 * is assigned to Configuration.AdministrativeTemplateRegistries. The two layouts differ only in a
 * trailing registry_client_extension field.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the Administrative Template Registry configuration module
    /// </summary>
    internal class AdministrativeTemplateReader : ModuleReaderBase
    {
        /// <summary>
        /// Creates an instance of this configuration module reader with the provided config text file contents
        /// </summary>
        /// <param name="configFileLines">Configuration text file giving the configuration within which to find this module's section</param>
        /// <param name="configuration">ProfileUnity configuration object to add the parsed items to</param>
        public AdministrativeTemplateReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Parse and add this module to the configuration that was sent to the constructor
        /// </summary>
        /// <returns></returns>
        public List<AdministrativeTemplateRegistry> Parse()
        {
            // Stays null unless one of the nested readers recognises its header, which is how the
            // fallback below detects that neither layout matched.
            List<AdministrativeTemplateRegistry> result = null;

            // The ten-field layout is tried first. Because each check is an exact line match, the
            // order only decides the winner when a section holds both header lines.
            AdministrativeTemplateReader687 r687Reader = new AdministrativeTemplateReader687(ConfigFileLines, Configuration);
            if (r687Reader.IsCorrectVersion())
            {
                result = r687Reader.Parse();
            }
            else
            {
                AdministrativeTemplateReader655 r655Reader = new AdministrativeTemplateReader655(ConfigFileLines, Configuration);
                if (r655Reader.IsCorrectVersion())
                {
                    result = r655Reader.Parse();
                }
            }

            // If not found, add an empty list
            if (result == null)
            {
                result = new List<AdministrativeTemplateRegistry>();
            }

            // Assigned here as well as in the nested AddToConfig so the property is set on every
            // path, including when no header matched; result cannot be null at this point.
            Configuration.AdministrativeTemplateRegistries = result;
            return result;
        }

        internal class AdministrativeTemplateReader655 : ModuleReaderSimpleBase<AdministrativeTemplateRegistry>
        {
            /// <summary>
            /// Must equal a section line character for character, including spacing and quotes,
            /// since IsCorrectVersion compares whole lines.
            /// </summary>
            private const string FieldLine = "$scriptstart_admx_field = \"filter_id\", \"registry_action\", \"process_action_post_login\", \"registry_hive\", \"registry_key\", \"registry_type\", \"registry_value\", \"registry_data\", \"registry_notes\"";

            /// <summary>
            /// The 9 is the number of fields in FieldLine above, and ArrayToObject reads exactly
            /// that many.
            /// </summary>
            public AdministrativeTemplateReader655(string[] configFileLines, Configuration configuration) : base("scriptstart_admx", 9, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                // Enumerable.Contains uses default string equality, so a header line that differs
                // only in case or trailing whitespace is not recognised.
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override AdministrativeTemplateRegistry ArrayToObject(string[] array)
            {
                AdministrativeTemplateRegistry result = new AdministrativeTemplateRegistry();

                // Starting at -1 with pre-increment makes the first read index 0. The assignments
                // must stay in the same order as the header fields; for example, Description reads
                // index 8, the ninth and last field.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Action = GetEnum<RegistryActionType>(array[++i]);
                result.ProcessActionPostLogin = GetBool(array[++i]);
                result.Hive = GetEnum<RegistryHiveType>(array[++i]);
                result.Key = array[++i];
                result.DataType = GetEnum<RegistryDataType>(array[++i]);
                result.Value = array[++i];
                result.Data = array[++i];
                result.Description = array[++i];

                return result;
            }

            protected override void AddToConfig(List<AdministrativeTemplateRegistry> items)
            {
                Configuration.AdministrativeTemplateRegistries = items;
            }
        }

        internal class AdministrativeTemplateReader687 : ModuleReaderSimpleBase<AdministrativeTemplateRegistry>
        {
            /// <summary>
            /// Same header as the nine-field reader with registry_client_extension appended, giving
            /// ten fields in all.
            /// </summary>
            private const string FieldLine = "$scriptstart_admx_field = \"filter_id\", \"registry_action\", \"process_action_post_login\", \"registry_hive\", \"registry_key\", \"registry_type\", \"registry_value\", \"registry_data\", \"registry_notes\", \"registry_client_extension\"";

            /// <summary>
            /// The 10 passed to the base is the field count of this header.
            /// </summary>
            public AdministrativeTemplateReader687(string[] configFileLines, Configuration configuration) : base("scriptstart_admx", 10, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override AdministrativeTemplateRegistry ArrayToObject(string[] array)
            {
                AdministrativeTemplateRegistry result = new AdministrativeTemplateRegistry();

                // Same positional walk as the nine-field reader, with one extra read that puts
                // ClientExtension at index 9.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Action = GetEnum<RegistryActionType>(array[++i]);
                result.ProcessActionPostLogin = GetBool(array[++i]);
                result.Hive = GetEnum<RegistryHiveType>(array[++i]);
                result.Key = array[++i];
                result.DataType = GetEnum<RegistryDataType>(array[++i]);
                result.Value = array[++i];
                result.Data = array[++i];
                result.Description = array[++i];
                result.ClientExtension = array[++i];

                return result;
            }

            protected override void AddToConfig(List<AdministrativeTemplateRegistry> items)
            {
                Configuration.AdministrativeTemplateRegistries = items;
            }
        }
    }
}
