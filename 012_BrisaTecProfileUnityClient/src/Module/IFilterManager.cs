/*
 * Declares evaluating a filter list, checking a single filter, a trigger-logoff-aware check, and
 * saving or loading a cache named by ini file.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    public interface IFilterManager {
        void EvaluateAll(IList<BrisaTec.ProfileUnity.Client.Common.Model.Filter> filters);
        bool Process(BrisaTec.ProfileUnity.Client.Common.Model.Filter filter);
        bool ProcessTriggerLogoffAware(BrisaTec.ProfileUnity.Client.Common.Model.Filter filter);
        void SaveCache(string iniFilename);
        void LoadCache(string iniFilename);
    }
}
