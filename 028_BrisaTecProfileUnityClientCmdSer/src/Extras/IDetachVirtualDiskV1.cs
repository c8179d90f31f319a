/*
 * Declares a virtual disk detach step for one session and user, given mount, parent, child and
 * cloud disk paths, plus a file check using the user's token.
 */
using System;
using System.Management;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface IDetachVirtualDiskV1
    {
        void Run(int sessionId, string userName, IntPtr userToken, IntPtr environmentBlock, string mountPath, string parentDiskPath, string childDiskPath, string cloudDiskPath);
        bool FileExists(string file, IntPtr userToken, IntPtr environmentBlock);
    }
}
