/*
 * Declares the same five methods as IFilterManager and adds condition value lookup and machine
 * class, operating system and connection flags, without inheriting from it.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    public interface IFilterModule
    {
        void EvaluateAll(IList<BrisaTec.ProfileUnity.Client.Common.Model.Filter> filters);
        bool Process(BrisaTec.ProfileUnity.Client.Common.Model.Filter filter);
        bool ProcessTriggerLogoffAware(BrisaTec.ProfileUnity.Client.Common.Model.Filter filter);
        /// <summary>
        /// filterRuleValue defaults to null, so a condition value can be asked for without a rule
        /// value.
        /// </summary>
        string GetConditionValue(FilterConditionType filterConditionType, string filterRuleValue = null);
        MachineClassFlag MachineClass();
        OperatingSystemFlag OperatingSystem();
        ConnectionFlag Connection();
        void SaveCache(string iniFilename);
        void LoadCache(string iniFilename);
    }
}
