/*
 * Where RDP keyboard input is applied: this machine, the remote machine, or the remote machine
 * only in full screen. Local is 0, the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpKeyboardType
    {
        [EnumDescription(Name = "On this Machine", Description = "")]
        Local = 0,
        [EnumDescription(Name = "On Remote Machine", Description = "")]
        Remote = 1,
        [EnumDescription(Name = "Only In Full Screen Mode", Description = "")]
        FullScreenOnly = 2
    }
}
