using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Model;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework;

namespace BrisaTec.ProfileUnity.Client.Module.RDP_Client
{
    internal interface IRDPClientModule
    {
        /// <summary>
        /// Processes Remote Desktop Client on user logons and updates the registry with the options chosen by the admin in the security group editor window.  
        /// </summary>
        void Logon(IList<RdpClient> _rdps);
    }
}
