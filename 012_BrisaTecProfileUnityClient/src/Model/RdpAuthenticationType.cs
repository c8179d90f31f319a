/*
 * What an RDP connection does when authentication fails (connect anyway, refuse or warn), with the
 * full option wording as the display name. AlwaysConnect is 0, the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpAuthenticationType
    {
        [EnumDescription(Name = "Always Connect, even if authentication fails", Description = "")]
        AlwaysConnect = 0,
        [EnumDescription(Name = "Do not connect if authentication fails", Description = "")]
        DisconnectOnAuthenticationFail = 1,
        [EnumDescription(Name = "Warn me if authentication fails", Description = "")]
        WarnOnAuthenticationFail = 2
    }

}
