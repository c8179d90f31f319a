/*
 * Declares loading alias definitions and a Replace that maps an input string to an output string.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IUserDefinedAliasModule
    {
        void Load(IList<BrisaTec.ProfileUnity.Client.Common.Model.UserDefinedAlias> userDefinedAliases);
        string Replace(string inputString);
    }
}
