/*
 * Contract with a Logon and a Logoff step taking FlexAppDia entries and an ini path hash string,
 * matching the signatures in the other numbered module interfaces.
 */
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    interface IFlexAppDiaModule_6_8_1
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
        void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
    }
}
