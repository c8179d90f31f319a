/*
 * Declares logon and logoff over TriggerPoint entries, each also receiving the ini name.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface ITriggerPointsModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.TriggerPoint> triggerPoints, string ini);
        void Logoff(IList<BrisaTec.ProfileUnity.Client.Common.Model.TriggerPoint> triggerPoints, string ini);
    }
}
