/*
 * Actions for a drive mapping, with display names: map one drive, disconnect one, or disconnect
 * all; Map is 0 and the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum DriveMappingActionType
    {
        [EnumDescription(Name = "Map", Description = "")]
        Map = 0,
        [EnumDescription(Name = "Disconnect", Description = "")]
        Disconnect = 1,
        [EnumDescription(Name = "Disconnect All", Description = "")]
        DisconnectAll = 2
    }
}
