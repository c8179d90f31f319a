/*
 * Declares the shim-init entry point: a caller picks a ShimInitType and passes custom-init,
 * client-exe timing and user-exclusion options to Run, which returns an int.
 */
using System;
using System.Collections.Specialized;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.UserInit
{
    public enum ShimInitType
    {
        Unknown = 0,
        CtxInit = 1,
        UserInit = 2,  
        RdpInit = 3
    }
    
    public interface IShimInitManager
    {
        #region UserInit

        /// <summary>
        /// IoCStartup loads the interception module only when LogLevel is exactly "Debug".
        /// </summary>
        [Log]   // Will log ENTRY and EXIT of this method using AOP 
        int Run(
            ShimInitType shimInitType,
            String optionalFileNameAndPathForCustomInit,
            String optionalArgsForCustomInit,
            bool runClientExeFirst,
            int delayBeforeRunningClientExeInMs,
            StringCollection usersExcludedFromProfileUnity,
            bool machineLevel = false,
            bool elevated = true,
            bool logon = true);
        
        #endregion
    }
}
