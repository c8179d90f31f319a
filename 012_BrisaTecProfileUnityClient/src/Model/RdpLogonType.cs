/*
 * How an RDP logon authenticates: by password (NTLM, per its display name), by smart card, or by
 * deciding later. Password is 0, the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpLogonType
    {
        [EnumDescription(Name = "Ask for password (NTLM)", Description = "")]
        Password = 0,
        [EnumDescription(Name = "Smart Card", Description = "")]
        SmartCard = 1,
        [EnumDescription(Name = "Allow me to select later", Description = "")]
        AskLater = 2
    }

}
