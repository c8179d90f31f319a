/*
 * Maps three-entry records of the "scriptstart_path" section onto Path objects (Filter, Action,
 * FullPath) and stores the list as Configuration.Paths.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class PathReader : ModuleReaderSimpleBase<Client.Common.Model.Path>
    {
        public PathReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_path", 3, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.Path ArrayToObject(string[] array)
        {
            var o = new Client.Common.Model.Path();

            // Indices 0, 1 and 2 give Filter, the PathActionType Action and the raw FullPath
            // string; the count of 3 given to the base matches these reads.
            int c = -1;
            o.Filter = GetFilter(array[++c]);
            o.Action = GetEnum<Client.Common.Model.PathActionType>(array[++c]);
            o.FullPath = array[++c];

            return o;
        }

        protected override void AddToConfig(List<Client.Common.Model.Path> items)
        {
            // The assignment replaces any Paths list already on the Configuration.
            Configuration.Paths = items;
        }
    }
}
