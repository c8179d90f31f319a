/*
 * Declares the logon and logoff calls for the FlexApp UIA module, each receiving the same kind of
 * UIA list.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IFlexAppUiaModule
    {
        void Logon(IList<Client.Common.Model.FlexAppUia> flexAppUias);
        void Logoff(IList<Client.Common.Model.FlexAppUia> flexAppUias);
    }
}
