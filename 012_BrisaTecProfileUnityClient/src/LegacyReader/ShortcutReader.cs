/*
 * Converts the Application Shortcut section of a configuration text file into Shortcut items and
 * stores them on the Configuration object. Three nested readers each recognise one header layout
 * by finding it as an exact line in the section: fourteen fields ending in window_style, thirteen
 * ending in pinned_location, and twelve that lack process_action_post_login. Parse asks them in
 * turn and lets the first match build the list, mapping each row's fields by position. With no
 * match it stores an empty list, so Configuration.Shortcuts is non-null after Parse.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the Application Shortcut configuration module
    /// </summary>
    internal class ShortcutReader : ModuleReaderBase
    {
        /// <summary>
        /// Creates an instance of this configuration module reader with the provided config text file contents
        /// </summary>
        /// <param name="configFileLines">Configuration text file giving the configuration within which to find this module's section</param>
        /// <param name="configuration">ProfileUnity configuration object to add the parsed items to</param>
        public ShortcutReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration)
		{
		}

        /// <summary>
        /// Parse and add this module to the configuration that was sent to the constructor
        /// </summary>
        /// <returns>A list of shortcuts</returns>
        public List<Shortcut> Parse()
        {
            // Left null when no header matches, which triggers the empty-list fallback.
            List<Shortcut> result = null;

            // Checks run in the order fourteen-field, twelve-field, then thirteen-field. Exact
            // whole-line matching means only one of them can match a given header line, so the
            // order only decides the case where several header lines are present.
            ShortcutReader685 sr685 = new ShortcutReader685(ConfigFileLines, Configuration);
            if (sr685.IsCorrectVersion())
            {
                result = sr685.Parse();
            }
            else
            {
                ShortcutReaderPre67 srpre67 = new ShortcutReaderPre67(ConfigFileLines, Configuration);
                if (srpre67.IsCorrectVersion())
                {
                    result = srpre67.Parse();
                }
                else
                {
                    ShortcutReader67 sr67 = new ShortcutReader67(ConfigFileLines, Configuration);
                    if (sr67.IsCorrectVersion())
                    {
                        result = sr67.Parse();
                    }
                }
            }
            
            // If not found, add an empty list
            if (result == null)
            {
                result = new List<Shortcut>();
            }

            // Assigned on every path, with null already replaced by the empty list built above.
            Configuration.Shortcuts = result;
            return result;
        }

        internal class ShortcutReader685 : ModuleReaderSimpleBase<Shortcut>
        {
            /// <summary>
            /// The thirteen-field header with window_style appended, giving the 14 fields passed to
            /// the base below.
            /// </summary>
            private const string FieldLine = "$scriptstart_shortcuts_field = \"filter_id\", \"shortcut_type\", \"shortcut_action\", \"process_action_post_login\", \"shortcut_overwrite\", \"shortcut_name\", \"shortcut_location\", \"shortcut_target\", \"shortcut_target_arguments\", \"shortcut_start_folder\", \"shortcut_icon_file\", \"shortcut_icon_index\", \"pinned_location\", \"window_style\"";

            public ShortcutReader685(string[] configFileLines, Configuration configuration) : base("scriptstart_shortcuts", 14, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override Shortcut ArrayToObject(string[] array)
            {
                Shortcut result = new Shortcut();

                // Index walk from 0 to 13: PinnedLocation is index 12 and WindowStyle index 13.
                // Reordering these assignments would shift every later field.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Type = GetEnum<ShortcutType>(array[++i]);
                result.Action = GetEnum<ActionType>(array[++i]);
                result.ProcessActionPostLogin = GetBool(array[++i]);
                result.Overwrite = GetBool(array[++i]);
                result.Name = array[++i];
                result.Location = GetEnum<ShortcutLocationType>(array[++i]);
                result.Target = array[++i];
                result.Arguments = array[++i];
                result.StartIn = array[++i];
                result.Icon = array[++i];
                result.IconIndex = GetInt32(array[++i]);
                result.PinnedLocation = GetEnum<ShortcutPinnedItemLocationType>(array[++i]);
                result.WindowStyle = GetEnum<ShortcutWindowStyleType>(array[++i]);

                return result;
            }

            protected override void AddToConfig(List<Shortcut> items)
            {
                Configuration.Shortcuts = items;
            }
        }

        internal class ShortcutReader67 : ModuleReaderSimpleBase<Shortcut>
        {
            /// <summary>
            /// Identical to the fourteen-field header minus window_style.
            /// </summary>
            private const string FieldLine = "$scriptstart_shortcuts_field = \"filter_id\", \"shortcut_type\", \"shortcut_action\", \"process_action_post_login\", \"shortcut_overwrite\", \"shortcut_name\", \"shortcut_location\", \"shortcut_target\", \"shortcut_target_arguments\", \"shortcut_start_folder\", \"shortcut_icon_file\", \"shortcut_icon_index\", \"pinned_location\"";

            public ShortcutReader67(string[] configFileLines, Configuration configuration) : base("scriptstart_shortcuts", 13, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override Shortcut ArrayToObject(string[] array)
            {
                Shortcut result = new Shortcut();

                // Same mapping as the fourteen-field reader, stopping at PinnedLocation at index
                // 12. WindowStyle is not assigned here.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Type = GetEnum<ShortcutType>(array[++i]);
                result.Action = GetEnum<ActionType>(array[++i]);
                result.ProcessActionPostLogin = GetBool(array[++i]);
                result.Overwrite = GetBool(array[++i]);
                result.Name = array[++i];
                result.Location = GetEnum<ShortcutLocationType>(array[++i]);
                result.Target = array[++i];
                result.Arguments = array[++i];
                result.StartIn = array[++i];
                result.Icon = array[++i];
                result.IconIndex = GetInt32(array[++i]);
                result.PinnedLocation = GetEnum<ShortcutPinnedItemLocationType>(array[++i]);

                return result;
            }

            protected override void AddToConfig(List<Shortcut> items)
            {
                Configuration.Shortcuts = items;
            }
        }

        internal class ShortcutReaderPre67 : ModuleReaderSimpleBase<Shortcut>
        {
            /// <summary>
            /// Lacks process_action_post_login, so it has 12 fields and differs from the
            /// thirteen-field header at the fourth position.
            /// </summary>
            private const string FieldLine = "$scriptstart_shortcuts_field = \"filter_id\", \"shortcut_type\", \"shortcut_action\", \"shortcut_overwrite\", \"shortcut_name\", \"shortcut_location\", \"shortcut_target\", \"shortcut_target_arguments\", \"shortcut_start_folder\", \"shortcut_icon_file\", \"shortcut_icon_index\", \"pinned_location\"";

            public ShortcutReaderPre67(string[] configFileLines, Configuration configuration) : base("scriptstart_shortcuts", 12, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override Shortcut ArrayToObject(string[] array)
            {
                Shortcut result = new Shortcut();

                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Type = GetEnum<ShortcutType>(array[++i]);
                result.Action = GetEnum<ActionType>(array[++i]);
                // This layout has no column for this value, so false is set without advancing i.
                // As a result, Overwrite reads index 3, where the other layouts read it from index
                // 4.
                result.ProcessActionPostLogin = false;
                result.Overwrite = GetBool(array[++i]);
                result.Name = array[++i];
                result.Location = GetEnum<ShortcutLocationType>(array[++i]);
                result.Target = array[++i];
                result.Arguments = array[++i];
                result.StartIn = array[++i];
                result.Icon = array[++i];
                // IconIndex is index 10 here rather than 11, and PinnedLocation is the last read,
                // at index 11, matching the 12 given to the base.
                result.IconIndex = GetInt32(array[++i]);
                result.PinnedLocation = GetEnum<ShortcutPinnedItemLocationType>(array[++i]);

                return result;
            }

            protected override void AddToConfig(List<Shortcut> items)
            {
                Configuration.Shortcuts = items;
            }
		}
    }
}
