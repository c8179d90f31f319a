/*
 * Converts the FlexApp One section of a configuration text file into FlexAppOne items and stores
 * them on the Configuration object. Parse has one nested reader, used only when its exact
 * seven-field header line is found among the section lines. Otherwise an empty list is stored, so
 * Configuration.FlexAppOnes is non-null after Parse.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the FlexApp One configuration module
    /// </summary>
    internal class FlexAppOnesReader : ModuleReaderBase
    {
        public FlexAppOnesReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Parse and add this module to the configuration that was sent to the constructor
        /// </summary>
        /// <returns>A list of FlexAppOnes</returns>
        public List<FlexAppOne> Parse()
        {
            // Stays null when the header line is absent, which selects the empty-list fallback.
            List<FlexAppOne> result = null;

            FlexAppOnesReader685 r685Reader = new FlexAppOnesReader685(ConfigFileLines, Configuration);
            if (r685Reader.IsCorrectVersion())
            {
                result = r685Reader.Parse();
            }

            // If not found, add an empty list
            if (result == null)
            {
                result = new List<FlexAppOne>();
            }

            Configuration.FlexAppOnes = result;
            return result;
        }

        internal class FlexAppOnesReader685 : ModuleReaderSimpleBase<FlexAppOne>
        {
            /// <summary>
            /// Compared as a whole line, so its spacing and quoting have to match the file exactly.
            /// </summary>
            private const string FieldLine = "$scriptstart_flexappone_field = \"filter_id\", \"flexappone_path\", \"flexappone_action\", \"flexappone_click_to_layer\", \"flexappone_debug\", \"flexappone_local_cache_path_override\", \"flexappone_other_command_line_options\"";

            public FlexAppOnesReader685(string[] configFileLines, Configuration configuration) : base("scriptstart_flexappone", 7, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override FlexAppOne ArrayToObject(string[] array)
            {
                FlexAppOne result = new FlexAppOne();

                // Walks indices 0 to 6 in header order, matching the 7 given to the base.
                // ClickToLayer and Debug go through GetBool, Action becomes a
                // FlexAppOneActionType, and the cache path override and command line options are
                // kept as strings.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Path = array[++i];
                result.Action = GetEnum<FlexAppOneActionType>(array[++i]);
                result.ClickToLayer = GetBool(array[++i]);
                result.Debug = GetBool(array[++i]);
                result.LocalCachePathOverride = array[++i];
                result.OtherCommandLineOptions = array[++i];

                return result;
            }

            protected override void AddToConfig(List<FlexAppOne> items)
            {
                Configuration.FlexAppOnes = items;
            }
        }
    }
}
