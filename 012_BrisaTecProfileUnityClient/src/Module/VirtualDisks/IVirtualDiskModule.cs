using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.VirtualDiskDriver;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.KnownFolder;
using BrisaTec.ProfileUnity.Client.Framework.Config.Model;
using BrisaTec.ProfileUnity.Client.Framework.Convert;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Framework.Files;

namespace BrisaTec.ProfileUnity.Client.Module.VirtualDisks
{
    interface IVirtualDiskModule
    {
        /// <summary>
        /// Attaches virtual disks at logon; logoff takes the same list so it can undo them.
        /// </summary>
        void Logon(IList<VirtualDisk> virtualDisks, string iniFileName);
        void Logoff(IList<VirtualDisk> virtualDisks);
    }
}
