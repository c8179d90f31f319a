using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represting the different kinds of rules for authentication methods in RDP sessions
    /// </summary>
    public enum RdpLogonType
    {
        /// <summary>
        /// Zero is password logon. Ask Later defers the choice to the connecting user.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Ask for password (NTLM)", Description = "")]
        Password = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Smart Card", Description = "")]
        SmartCard = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Allow me to select later", Description = "")]
        AskLater = 2
    }
}
