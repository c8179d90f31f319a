using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represting the different kinds of rules for TS Gateways in RDP sessions
    /// </summary>
    public enum RdpGatewayType
    {
        /// <summary>
        /// Zero is automatic detection, so an unset gateway setting does not force a particular
        /// server.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Automatically detect TS Gateway server settings", Description = "")]
        Automatic = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Use these TS Gateway server settings", Description = "")]
        UseTsGateway = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Do not use a TS Gateway server", Description = "")]
        DoNotUseTsGateway = 2
    }
}
