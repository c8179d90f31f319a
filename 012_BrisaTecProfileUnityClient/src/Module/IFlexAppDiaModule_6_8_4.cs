/*
 * Declares Logon and Logoff over a list of FlexAppDia entries and an ini path hash string, with
 * the same signatures as every other numbered module interface.
 */
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    interface IFlexAppDiaModule_6_8_4
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
        void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash);
    }
}
