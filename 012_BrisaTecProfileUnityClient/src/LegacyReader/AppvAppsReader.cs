/*
 * Converts the App-V Applications section of a configuration text file into AppvApp items and
 * stores them on the Configuration object. Parse first tries a four-field header, then a six-field
 * one that adds deployment and user configuration file fields. The first nested reader whose exact
 * header line appears in the section maps each row by position. If neither matches,
 * Configuration.AppvApps receives an empty list, so it is non-null after Parse.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the App-V Applications configuration module
    /// </summary>
    internal class AppvAppsReader : ModuleReaderBase
    {
        public AppvAppsReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Parse and add this module to the configuration that was sent to the constructor
        /// </summary>
        /// <returns>A list of AppvApps</returns>
        public List<AppvApp> Parse()
        {
            List<AppvApp> result = null;

            // The four-field layout is tried before the six-field one. Since each check is an
            // exact line match, the order only matters when both header lines are present.
            AppvAppsReader685 r685Reader = new AppvAppsReader685(ConfigFileLines, Configuration);
            if (r685Reader.IsCorrectVersion())
            {
                result = r685Reader.Parse();
            }
            else
            {
                AppvAppsReader687 r687Reader = new AppvAppsReader687(ConfigFileLines, Configuration);
                if (r687Reader.IsCorrectVersion())
                {
                    result = r687Reader.Parse();
                }
            }

            // If not found, add an empty list
            if (result == null)
            {
                result = new List<AppvApp>();
            }

            // Set here as well so the no-match case still stores a list rather than leaving the
            // property untouched.
            Configuration.AppvApps = result;
            return result;
        }

        internal class AppvAppsReader685 : ModuleReaderSimpleBase<AppvApp>
        {
            /// <summary>
            /// Must match a section line exactly. The six-field header starts with the same text
            /// but is a different line, so it does not satisfy this check.
            /// </summary>
            private const string FieldLine = "$scriptstart_appvapp_field = \"filter_id\", \"appvapp_path\", \"appvapp_action\", \"appvapp_localcacheoverridepath\"";

            public AppvAppsReader685(string[] configFileLines, Configuration configuration) : base("scriptstart_appvapp", 4, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override AppvApp ArrayToObject(string[] array)
            {
                AppvApp result = new AppvApp();

                // Reads indices 0 to 3 in header order. Action is parsed into AppvAppActionType,
                // while the path and cache override path stay raw strings.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Path = array[++i];
                result.Action = GetEnum<AppvAppActionType>(array[++i]);
                result.LocalCacheOverridePath = array[++i];

                return result;
            }

            protected override void AddToConfig(List<AppvApp> items)
            {
                Configuration.AppvApps = items;
            }
        }

        internal class AppvAppsReader687 : ModuleReaderSimpleBase<AppvApp>
        {
            /// <summary>
            /// The four-field header with the deployment and user configuration file fields
            /// appended, six fields in all.
            /// </summary>
            private const string FieldLine = "$scriptstart_appvapp_field = \"filter_id\", \"appvapp_path\", \"appvapp_action\", \"appvapp_localcacheoverridepath\", \"appvapp_deploymentconfigurationfile\", \"appvapp_userconfigurationfile\"";

            /// <summary>
            /// The 6 passed to the base is the field count of this header.
            /// </summary>
            public AppvAppsReader687(string[] configFileLines, Configuration configuration) : base("scriptstart_appvapp", 6, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override AppvApp ArrayToObject(string[] array)
            {
                AppvApp result = new AppvApp();

                // Same order as the four-field mapping, with the two configuration file paths read
                // from indices 4 and 5.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Path = array[++i];
                result.Action = GetEnum<AppvAppActionType>(array[++i]);
                result.LocalCacheOverridePath = array[++i];
                result.DeploymentConfigurationFile = array[++i];
                result.UserConfigurationFile = array[++i];

                return result;
            }

            protected override void AddToConfig(List<AppvApp> items)
            {
                Configuration.AppvApps = items;
            }
        }
    }
}
