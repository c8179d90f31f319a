/*
 * Reads two-column scriptstart_time records, a filter followed by a server string kept as written,
 * into TimeSync objects, and AddToConfig replaces the configuration's TimeSyncs with the list.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class TimeSyncReader : ModuleReaderSimpleBase<TimeSync>
    {
        public TimeSyncReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_time", 2, configFileLines, configuration)
        {

        }

        protected override TimeSync ArrayToObject(string[] array)
        {
            TimeSync timeSync = new TimeSync();
            var i = -1;
            timeSync.Filter = GetFilter(array[++i]);
            timeSync.Server = array[++i];

            return timeSync;
        }

        protected override void AddToConfig(List<TimeSync> items)
        {
            Configuration.TimeSyncs = items;
        }
    }
}
