/*
 * Maps seven-column scriptstart_triggerpoint records to TriggerPoint objects, and AddToConfig
 * replaces the configuration's TriggerPoints with them.
 */
using System;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class TriggerPointsReader : ModuleReaderSimpleBase<TriggerPoint>
    {
        public TriggerPointsReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_triggerpoint", 7, configFileLines, configuration)
        {

        }

        protected override TriggerPoint ArrayToObject(string[] array)
        {
            TriggerPoint triggerPoint = new TriggerPoint();
            var i = -1;
            // Columns by index are 0 filter, 1 type, 2 module, 3 process name, 4 interval in
            // minutes, 5 delay in seconds and 6 INI path; only indexes 4 and 5 go through
            // GetInt32.
            triggerPoint.Filter = GetFilter(array[++i]);
            triggerPoint.Type = GetEnum<TriggerPointType>(array[++i]);
            triggerPoint.Module = GetEnum<TriggerPointModuleType>(array[++i]);
            triggerPoint.ProcessName = array[++i];
            triggerPoint.IntervalInMinutes = GetInt32(array[++i]);
            triggerPoint.DelayInSeconds = GetInt32(array[++i]);
            triggerPoint.IniPath = array[++i];

            return triggerPoint;
        }

        protected override void AddToConfig(List<TriggerPoint> items)
        {
            Configuration.TriggerPoints = items;
        }
    }
}
