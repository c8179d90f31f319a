/*
 * Declares logon that returns a list of tasks the caller can wait on, and logoff, both over
 * AppvApp entries.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IAppvModule
    {
        List<Task> Logon(IList<AppvApp> appvApps);
        void Logoff(IList<AppvApp> appvpps);
    }
}
