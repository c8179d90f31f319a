/*
 * Converts the MSIX Applications section of a configuration text file into MsixApp items and
 * stores them on the Configuration object. Parse uses its single nested reader only when that
 * reader's exact four-field header line appears in the section. Otherwise it stores an empty list,
 * so Configuration.MsixApps is non-null after Parse.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the MSIX Applications configuration module
    /// </summary>
    internal class MsixAppsReader : ModuleReaderBase
    {
        public MsixAppsReader(string[] configFileLines, Configuration configuration) : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Parse and add this module to the configuration that was sent to the constructor
        /// </summary>
        /// <returns>A list of MsixApps</returns>
        public List<MsixApp> Parse()
        {
            // Remains null when the header is not found, and is then replaced with an empty list.
            List<MsixApp> result = null;

            MsixAppsReader685 r685Reader = new MsixAppsReader685(ConfigFileLines, Configuration);
            if (r685Reader.IsCorrectVersion())
            {
                result = r685Reader.Parse();
            }

            // If not found, add an empty list
            if (result == null)
            {
                result = new List<MsixApp>();
            }

            Configuration.MsixApps = result;
            return result;
        }

        internal class MsixAppsReader685 : ModuleReaderSimpleBase<MsixApp>
        {
            /// <summary>
            /// Has the same four-field shape as the App-V header but with msixapp names. It must
            /// appear as an exact line for the section to be read.
            /// </summary>
            private const string FieldLine = "$scriptstart_msixapp_field = \"filter_id\", \"msixapp_path\", \"msixapp_action\", \"msixapp_localcacheoverridepath\"";

            public MsixAppsReader685(string[] configFileLines, Configuration configuration) : base("scriptstart_msixapp", 4, configFileLines, configuration)
            {
            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains<string>(FieldLine);
            }

            protected override MsixApp ArrayToObject(string[] array)
            {
                MsixApp result = new MsixApp();

                // Reads indices 0 to 3 in header order to match the 4 given to the base.
                int i = -1;
                result.Filter = GetFilter(array[++i]);
                result.Path = array[++i];
                result.Action = GetEnum<MsixAppActionType>(array[++i]);
                result.LocalCacheOverridePath = array[++i];

                return result;
            }

            protected override void AddToConfig(List<MsixApp> items)
            {
                Configuration.MsixApps = items;
            }
        }
    }
}
