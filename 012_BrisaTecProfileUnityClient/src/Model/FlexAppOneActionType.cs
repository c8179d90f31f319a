/*
 * Where registration reads from, the network or the local cache, with display names; the members
 * and numbers match MsixAppActionType.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum FlexAppOneActionType
    {
        [EnumDescription(Name = "Register from Network", Description = "")]
        Network = 0,
        [EnumDescription(Name = "Register from Local Cache", Description = "")]
        LocalCache = 1
    }
}
