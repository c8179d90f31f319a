/*
 * Chooses whether an app launches during configuration execution (0) or after it (1), with display
 * names for each.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum AppLauncherTimingType
    {
        [EnumDescription(Name = "During Configuration Execution", Description = "")]
        During = 0,

        [EnumDescription(Name = "After Configuration Execution", Description = "")]
        After = 1
    }
}
