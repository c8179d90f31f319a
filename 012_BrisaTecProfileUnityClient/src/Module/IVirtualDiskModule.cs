using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// Attaches virtual disks at logon and handles them again at logoff.
    /// </summary>
    internal interface IVirtualDiskModule
    {
        void Logon(IList<VirtualDisk> virtualDisks);
        void Logoff(IList<VirtualDisk> virtualDisks);
    }
}
