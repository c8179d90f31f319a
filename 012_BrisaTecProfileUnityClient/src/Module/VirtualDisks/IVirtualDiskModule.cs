/*
 * Declares virtual disk handling at logon, with the disk list and an ini file name, and at logoff,
 * with the list alone.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module.VirtualDisks
{
    interface IVirtualDiskModule
    {
        void Logon(IList<VirtualDisk> virtualDisks, string iniFileName);
        void Logoff(IList<VirtualDisk> virtualDisks);
    }
}
