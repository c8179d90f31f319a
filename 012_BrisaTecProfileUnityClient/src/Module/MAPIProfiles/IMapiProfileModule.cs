/*
 * Declares the single logon call of the MAPI profile module, which takes a list of profiles.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.MAPIProfiles
{
    internal interface IMapiProfileModule
    {
        void Logon(IList<MapiProfile> profiles);
    }
}
