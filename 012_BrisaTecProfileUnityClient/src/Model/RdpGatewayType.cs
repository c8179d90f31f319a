/*
 * How an RDP connection chooses a TS Gateway: detect the settings automatically, use given
 * settings, or use none. Automatic is 0 and therefore the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpGatewayType
    {
        [EnumDescription(Name = "Automatically detect TS Gateway server settings", Description = "")]
        Automatic = 0,
        [EnumDescription(Name = "Use these TS Gateway server settings", Description = "")]
        UseTsGateway = 1,
        [EnumDescription(Name = "Do not use a TS Gateway server", Description = "")]
        DoNotUseTsGateway = 2
    }
}
