/*
 * Two-state switch with display names; Disable is 0, so it is also the type's default value.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum DesktopStartMenuState
    {
        [EnumDescription(Name = "Disable")]
        Disable = 0,
        [EnumDescription(Name = "Enable")]
        Enable = 1
    }
}
