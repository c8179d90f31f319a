using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// Reads the "scriptstart_path" section, with 3 fields per row: filter, action and full path.
    /// </summary>
    internal class PathReader : ModuleReaderSimpleBase<Common.Model.Path>
    {
        public PathReader(string[] configFileLines, Common.Model.Configuration configuration)
            : base("scriptstart_path", 3, configFileLines, configuration)
        {
        }

        protected override Common.Model.Path ArrayToObject(string[] array)
        {
            var o = new Common.Model.Path();

            int c = -1;
            o.Filter = GetFilter(array[++c]);
            o.Action = GetEnum<Common.Model.PathActionType>(array[++c]);
            o.FullPath = array[++c];

            return o;
        }

        /// <summary>
        /// Replaces the configuration's path list with the parsed items.
        /// </summary>
        protected override void AddToConfig(List<Common.Model.Path> items)
        {
            Configuration.Paths = items;
        }
    }
}
