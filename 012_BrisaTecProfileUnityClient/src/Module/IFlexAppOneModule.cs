/*
 * Declares logon returning tasks for the caller to wait on, and logoff, both over FlexAppOne
 * lists.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IFlexAppOneModule
    {
        List<Task> Logon(IList<FlexAppOne> flexAppOnes);
        void Logoff(IList<FlexAppOne> flexAppOnes);
    }
}
