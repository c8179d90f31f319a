/*
 * Where RDP session sound plays: on this machine, not at all, or left at the remote machine. Local
 * is 0, the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpSoundType
    {
        [EnumDescription(Name = "Bring to this Machine", Description = "")]
        Local = 0,
        [EnumDescription(Name = "Do Not Play", Description = "")]
        DoNotPlay = 1,
        [EnumDescription(Name = "Leave at Remote Machine", Description = "")]
        Remote = 2
    }
}
