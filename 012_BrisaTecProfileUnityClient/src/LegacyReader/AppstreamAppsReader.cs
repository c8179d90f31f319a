/*
 * Converts the AppStream Applications section of a configuration text file into AppstreamApp items
 * and stores them on the Configuration object. Parse knows one layout, recognised by an exact
 * header line. If that line is present, the nested reader builds the list; otherwise an empty list
 * is stored, so Configuration.AppstreamApps is set to a non-null list either way.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the AppStream Applications configuration module
    /// </summary>
    internal class AppstreamAppsReader : ModuleReaderBase
    {
        public AppstreamAppsReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Parse and add this module to the configuration that was sent to the constructor
        /// </summary>
        /// <returns>A list of AppStreamApps</returns>
        public List<AppstreamApp> Parse()
        {
            // Stays null when the header is absent, which leads to the empty-list fallback below.
            List<AppstreamApp> result = null;

            AppstreamAppsReader685 r685Reader = new AppstreamAppsReader685(ConfigFileLines, Configuration);
            if (r685Reader.IsCorrectVersion())
            {
                result = r685Reader.Parse();
            }

            // If not found, add an empty list
            if (result == null)
            {
                result = new List<AppstreamApp>();
            }

            Configuration.AppstreamApps = result;
            return result;
        }

        internal class AppstreamAppsReader685 : ModuleReaderSimpleBase<AppstreamApp>
        {
            /// <summary>
            /// Compared as a whole line, so any change in field names, order, spacing or quoting
            /// leaves the section unrecognised and yields an empty list.
            /// </summary>
            private const string FieldLine = "$scriptstart_appstreamapp_field = \"filter_id\", \"appstreamapp_name\", \"appstreamapp_target\", \"appstreamapp_target_arguments\", \"appstreamapp_start_folder\", \"appstreamapp_icon_file\", \"appstreamapp_icon_index\"";

            public AppstreamAppsReader685(string[] configFileLines, Configuration configuration) : base("scriptstart_appstreamapp", 7, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override AppstreamApp ArrayToObject(string[] array)
            {
                AppstreamApp result = new AppstreamApp();

                // Fields are read by position from index 0 to 6, matching the 7 passed to the
                // base. IconIndex, the seventh field, is the only numeric conversion.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Name = array[++i];
                result.Target = array[++i];
                result.Arguments = array[++i];
                result.StartIn = array[++i];
                result.Icon = array[++i];
                result.IconIndex = GetInt32(array[++i]);
                
                return result;
            }

            protected override void AddToConfig(List<AppstreamApp> items)
            {
                Configuration.AppstreamApps = items;
            }
        }
    }
}
