/*
 * Declares ThinApp handling at logon and at logoff. Each call receives a list of ThinApp entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.ThinApp
{
    interface IThinAppModule
    {
        void Logon(IList<Client.Common.Model.ThinApp> thinApps);
        void Logoff(IList<Client.Common.Model.ThinApp> thinapps);
    }
}
