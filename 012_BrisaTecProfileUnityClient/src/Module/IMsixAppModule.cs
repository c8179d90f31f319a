/*
 * Declares logon returning a list of tasks and logoff, both over MsixApp entries.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IMsixAppModule
    {
        List<Task> Logon(IList<MsixApp> msixApps);
        void Logoff(IList<MsixApp> msixApps);
    }
}
