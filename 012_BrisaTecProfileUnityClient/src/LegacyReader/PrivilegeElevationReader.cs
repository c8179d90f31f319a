/*
 * Maps each row of the "scriptstart_elevation" section to a PrivilegeElevation and stores the
 * resulting list on Configuration.PrivilegeElevations.
 */
using System;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class PrivilegeElevationReader : ModuleReaderSimpleBase<PrivilegeElevation>
    {
        /// <summary>
        /// Four matches the columns ArrayToObject reads; no version check is overridden here,
        /// unlike the multi-layout readers.
        /// </summary>
        public PrivilegeElevationReader(string[] configFileLines, Configuration configuration) : base("scriptstart_elevation", 4, configFileLines, configuration) { }

        /// <summary>
        /// Columns in order: filter at index 0, action at 1, match kind at 2, and the value at 3,
        /// which is kept as raw text.
        /// </summary>
        protected override PrivilegeElevation ArrayToObject(string[] array)
        {
            var obj = new PrivilegeElevation();

            var offset = -1;

            obj.Filter = GetFilter(array[++offset]);
            obj.Action = GetEnum<PrivilegeElevationActionType>(array[++offset]);
            obj.Match = GetEnum<PrivilegeElevationMatchType>(array[++offset]);
            obj.Value = array[++offset];

            return obj;
        }

        protected override void AddToConfig(System.Collections.Generic.List<PrivilegeElevation> items)
        {
            Configuration.PrivilegeElevations = items;
        }
    }
}
