/*
 * Declares a Logon and a Logoff method over FlexAppDia entries and an ini path hash string; the
 * sibling numbered module interfaces share the same two signatures.
 */
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    interface IFlexAppDiaModule_6_8_2
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
        void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
    }
}
