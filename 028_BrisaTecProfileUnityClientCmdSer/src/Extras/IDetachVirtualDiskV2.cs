/*
 * Declares a virtual disk detach keyed by SID, not session ID, with disk paths and a job source
 * file.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface IDetachVirtualDiskV2
    {
        void Run(IntPtr userToken, IntPtr userEnvironmentBlock, bool virtualDiskModuleMode, string sid, string mountPath, string parentDiskPath, string childDiskPath, string cloudDiskPath, string jobSourceFile);
        /// <summary>
        /// Hands back through out parameters the token and environment block to run under, chosen
        /// from the two flags and the given user values.
        /// </summary>
        void ChooseUser(bool virtualDiskModuleMode, bool forceRunAsSystem, IntPtr userToken, IntPtr userEnvironmentBlock, out IntPtr token, out IntPtr environmentBlock);
        bool FileExists(string file, IntPtr userToken, IntPtr environmentBlock);
    }
}
