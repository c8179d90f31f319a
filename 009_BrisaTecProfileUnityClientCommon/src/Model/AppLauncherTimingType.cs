/*
 * Two timing choices with display names; During is 0 and After is 1.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum AppLauncherTimingType
    {
        [EnumDescription(Name = "During Configuration Execution")]
        During,

        [EnumDescription(Name = "After Configuration Execution")]
        After
    }
}
