/*
 * Trigger definition under a Filter: type, module, process name, interval, delay and an INI path.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class TriggerPoint
    {
        public virtual Filter Filter { get; set; }

        public virtual TriggerPointType Type { get; set; }

        public virtual TriggerPointModuleType Module { get; set; }
        public virtual string ProcessName { get; set; }

        /// <summary>
        /// Minutes here but seconds for DelayInSeconds; the units differ.
        /// </summary>
        public virtual int IntervalInMinutes { get; set; }

        public virtual int DelayInSeconds { get; set; }

        public virtual string IniPath { get; set; }
    }
}
