using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using System.Collections.Generic;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    /// <summary>
    /// Unlike the earlier module versions, both calls also take enableCloaking, the same flag that
    /// IEnvironmentSettingManager.Load receives.
    /// </summary>
    interface IFlexAppDiaModule_6_8_5
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking);
        void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool enableCloaking);
    }
}
