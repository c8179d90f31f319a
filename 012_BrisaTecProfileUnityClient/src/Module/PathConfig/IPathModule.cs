/*
 * Declares a single logon operation over Path entries from the common model.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.PathConfig
{
    internal interface IPathModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.Path> _paths);
    }
}
