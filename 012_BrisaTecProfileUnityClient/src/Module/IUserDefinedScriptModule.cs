/*
 * Declares script hooks before and after both logon and logoff, each over a UserDefinedScript
 * list, plus caching of logoff scripts.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IUserDefinedScriptModule
    {
        void PreLogon(IList<BrisaTec.ProfileUnity.Client.Common.Model.UserDefinedScript> userDefinedScripts);
        void PostLogon(IList<BrisaTec.ProfileUnity.Client.Common.Model.UserDefinedScript> userDefinedScripts);
        void PreLogoff(IList<BrisaTec.ProfileUnity.Client.Common.Model.UserDefinedScript> userDefinedScripts);
        void PostLogoff(IList<BrisaTec.ProfileUnity.Client.Common.Model.UserDefinedScript> userDefinedScripts);
        void CacheLogoffScripts(IList<BrisaTec.ProfileUnity.Client.Common.Model.UserDefinedScript> userDefinedScripts);
    }
}
