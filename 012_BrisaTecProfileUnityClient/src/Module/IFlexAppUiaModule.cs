using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// Applies FlexApp UIA entries at logon and reverts them at logoff.
    /// </summary>
    internal interface IFlexAppUiaModule
    {
        void Logon(IList<Model.FlexAppUia> flexAppUias);
        void Logoff(IList<Model.FlexAppUia> flexAppUias);
    }
}
