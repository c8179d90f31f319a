/*
 * Contract with Logon and Logoff, each given the FlexAppDia entries and an ini path hash string;
 * the other numbered module interfaces have the same shape.
 */
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    interface IFlexAppDiaModule_6_8_3
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
        void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
    }
}
