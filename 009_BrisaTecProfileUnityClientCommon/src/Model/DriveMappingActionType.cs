/*
 * Lists three drive mapping actions numbered 0 to 2, with Map as the default 0; DisconnectAll is a
 * separate action from Disconnect.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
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
