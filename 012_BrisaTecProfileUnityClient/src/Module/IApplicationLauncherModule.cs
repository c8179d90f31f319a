/*
 * Declares one logon call taking launcher entries, an AppLauncherTimingType value and the ini, so
 * the timing is chosen per call rather than by separate methods.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IApplicationLauncherModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.ApplicationLauncher> applicationLaunchers,
            BrisaTec.ProfileUnity.Client.Common.Model.AppLauncherTimingType timing, string ini);
    }
}
