/*
 * Chooses whether a package is registered from the network (0, the default) or from a local cache
 * (1).
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum FlexAppOneActionType
    {
        [EnumDescription(Name = "Register from Network", Description = "")]
        Network = 0,

        [EnumDescription(Name = "Register from Local Cache", Description = "")]
        LocalCache = 1
    }
}
