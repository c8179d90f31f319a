/*
 * Declares logon and logoff over FlexAppDia entries, each receiving an ini path hash, plus cache
 * clearing and starting a system tray asynchronously.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IFlexAppDiaModule
    {
        /// <summary>
        /// Only logon takes the cache throttle filter, the decimal throttle target and the
        /// preservation flag; logoff receives just the cloaking and throttle switches.
        /// </summary>
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.FlexAppDia> flexAppDias, string iniFileNameAndPathHash,
            bool enableCloaking, bool enableCacheThrottle, BrisaTec.ProfileUnity.Client.Common.Model.Filter cacheThrottleFilter,
            decimal cacheThrottleTarget, bool applicationPreservationMode
            );
        void Logoff(IList<BrisaTec.ProfileUnity.Client.Common.Model.FlexAppDia> flexAppDias, string iniFileNameAndPathHash,
            bool enableCloaking, bool enableCacheThrottle);
        void ClearCache();
        void RunFlexAppSysTrayAsync();
    }
}
