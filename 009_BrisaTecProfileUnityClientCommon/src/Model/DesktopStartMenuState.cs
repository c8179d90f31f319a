/*
 * Two-state switch with an EnumDescription name per member; Disable is 0 and therefore the default
 * value.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum DesktopStartMenuState
    {
        [EnumDescription(Name = "Disable")]
        Disable = 0,

        [EnumDescription(Name = "Enable")]
        Enable = 1
    }
}
