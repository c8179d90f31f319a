/*
 * Declares the logon and logoff calls for the FlexApp DIA module; both take the DIA list plus an
 * INI name string.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// Module for configuring FlexApp DIAs.
    /// </summary>
    internal interface IFlexAppDiaModuleLatest
    {
        void Logon(IList<FlexAppDia> flexAppDias, string iniName);

        void Logoff(IList<FlexAppDia> flexAppDias, string iniName);
    }
}
