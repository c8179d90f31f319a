/*
 * Where an MSIX app is registered from, network or local cache; the values match
 * FlexAppOneActionType, Network 0 and LocalCache 1.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum MsixAppActionType
    {
        [EnumDescription(Name = "Register from Network", Description = "")]
        Network = 0,
        [EnumDescription(Name = "Register from Local Cache", Description = "")]
        LocalCache = 1
    }
}
