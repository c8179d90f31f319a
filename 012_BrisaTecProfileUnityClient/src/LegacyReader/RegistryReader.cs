/*
 * Chooses between two layouts of the "scriptstart_registry" section by exact match on its
 * field-name line, parses the records with the nested reader for that layout, and stores the list
 * as Configuration.Registries. The outer Parse tries RegistryReaderPre65 first and only then
 * RegistryReader65, and falls back to an empty list. The two layouts differ only in the
 * process_action_post_login column after registry_action.
 */
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class RegistryReader : ModuleReaderBase
    {
        public RegistryReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// The result is never null: when neither field line matches, or the chosen reader returns
        /// null, an empty list is returned and stored.
        /// </summary>
        public System.Collections.Generic.List<Client.Common.Model.Registry> Parse()
        {
            System.Collections.Generic.List<Client.Common.Model.Registry> result = null;

            // Both nested readers are built from the same ConfigFileLines and Configuration, and
            // at most one of them parses.
            var pre65 = new RegistryReaderPre65(ConfigFileLines, Configuration);
            if (pre65.IsCorrectVersion())
                result = pre65.Parse();
            else
            {
                // Only tried when the eight-field line is missing, so a section containing both
                // lines is read with the eight-field layout.
                var r65 = new RegistryReader65(ConfigFileLines, Configuration);
                if (r65.IsCorrectVersion())
                    result = r65.Parse();
            }

            if (result == null)
                result = new System.Collections.Generic.List<Client.Common.Model.Registry>();

            // Assigned after the nested Parse whatever it did, so Registries always ends as the
            // returned list.
            Configuration.Registries = result;

            return result;
        }

        /// <summary>
        /// Reads the nine-field layout, with process_action_post_login at index 2.
        /// </summary>
        internal class RegistryReader65 : ModuleReaderSimpleBase<Client.Common.Model.Registry>
        {
            /// <summary>
            /// Must equal a section line exactly; any change in spacing or column order makes
            /// IsCorrectVersion fail.
            /// </summary>
            private const string FieldLine =
                "$scriptstart_registry_field = \"filter_id\", \"registry_action\", \"process_action_post_login\", \"registry_hive\", \"registry_key\", \"registry_type\", \"registry_value\", \"registry_data\", \"registry_notes\"";

            public RegistryReader65(string[] configFileLines, Client.Common.Model.Configuration configuration)
                : base("scriptstart_registry", 9, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                // Linq Contains compares whole lines for equality with FieldLine, not substrings.
                return SectionLines.Contains(FieldLine);
            }

            protected override Client.Common.Model.Registry ArrayToObject(string[] array)
            {
                var r = new Client.Common.Model.Registry();

                // Indices follow FieldLine: 0 filter_id, 1 registry_action, 2
                // process_action_post_login, 3 registry_hive, 4 registry_key, 5 registry_type to
                // DataType, 6 value, 7 data, and 8 registry_notes to Description.
                int c = -1;
                r.Filter = GetFilter(array[++c]);
                r.Action = GetEnum<Client.Common.Model.RegistryActionType>(array[++c]);
                r.ProcessActionPostLogin = GetBool(array[++c]);
                r.Hive = GetEnum<Client.Common.Model.RegistryHiveType>(array[++c]);
                r.Key = array[++c];
                r.DataType = GetEnum<Client.Common.Model.RegistryDataType>(array[++c]);
                r.Value = array[++c];
                r.Data = array[++c];
                r.Description = array[++c];

                return r;
            }

            protected override void AddToConfig(System.Collections.Generic.List<Client.Common.Model.Registry> items)
            {
                Configuration.Registries = items;
            }
        }

        /// <summary>
        /// Reads the eight-field layout without process_action_post_login, so the hive is at index
        /// 2 and the notes at index 7.
        /// </summary>
        internal class RegistryReaderPre65 : ModuleReaderSimpleBase<Client.Common.Model.Registry>
        {
            private const string FieldLine =
                "$scriptstart_registry_field = \"filter_id\", \"registry_action\", \"registry_hive\", \"registry_key\", \"registry_type\", \"registry_value\", \"registry_data\", \"registry_notes\"";

            public RegistryReaderPre65(string[] configFileLines, Client.Common.Model.Configuration configuration)
                : base("scriptstart_registry", 8, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine);
            }

            protected override Client.Common.Model.Registry ArrayToObject(string[] array)
            {
                var r = new Client.Common.Model.Registry();

                int c = -1;
                r.Filter = GetFilter(array[++c]);
                r.Action = GetEnum<Client.Common.Model.RegistryActionType>(array[++c]);
                // Set without consuming an entry, so Hive still reads index 2. Advancing c here
                // would pair every later property with the wrong column.
                r.ProcessActionPostLogin = false;
                r.Hive = GetEnum<Client.Common.Model.RegistryHiveType>(array[++c]);
                r.Key = array[++c];
                // registry_type is converted with GetEnum into DataType, and registry_notes
                // becomes Description two lines below.
                r.DataType = GetEnum<Client.Common.Model.RegistryDataType>(array[++c]);
                r.Value = array[++c];
                r.Data = array[++c];
                r.Description = array[++c];

                return r;
            }

            protected override void AddToConfig(System.Collections.Generic.List<Client.Common.Model.Registry> items)
            {
                // Writes the list to Configuration.Registries, which the outer Parse then
                // overwrites with its own result.
                Configuration.Registries = items;
            }
        }
    }
}
