/*
 * Declares logon with the ini and post-logon over option lists; the model type is qualified in
 * full because InternetExplorer alone here resolves to this namespace.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.InternetExplorer
{
    internal interface IInternetExplorerModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.InternetExplorer> _explorerOptions, string ini);
        void PostLogon(IList<BrisaTec.ProfileUnity.Client.Common.Model.InternetExplorer> _explorerOptions);
    }
}
