/*
 * Declares Logon and Logoff, each over a list of FlexAppDia entries and an ini path hash string,
 * with signatures identical to those of the sibling numbered module interfaces.
 */
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    interface IFlexAppDiaModule_6_8_0
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
        void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
    }
}
