using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represting the different kinds of rules for authentication failure handling in RDP sessions
    /// </summary>
    public enum RdpAuthenticationType
    {
        /// <summary>
        /// The numbers are ordered differently from the display text, so map by value, not by list
        /// position.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Always Connect, even if authentication fails", Description = "")]
        AlwaysConnect = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Do not connect if authentication fails", Description = "")]
        DisconnectOnAuthenticationFail = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Warn me if authentication fails", Description = "")]
        WarnOnAuthenticationFail = 2
    }
}
