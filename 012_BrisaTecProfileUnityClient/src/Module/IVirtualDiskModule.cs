/*
 * Declares the logon and logoff calls of the virtual disk module, each taking a list of virtual
 * disks.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IVirtualDiskModule
    {
        void Logon(IList<VirtualDisk> virtualDisks);
        void Logoff(IList<VirtualDisk> virtualDisks);
    }
}
