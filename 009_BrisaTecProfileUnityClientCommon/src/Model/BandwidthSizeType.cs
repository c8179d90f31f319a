/*
 * Bandwidth units with display names; Kbps is 0 and Mbps is 1.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum BandwidthSizeType
    {
        [EnumDescription(Name = "Kbps")]
        Kbps,

        [EnumDescription(Name = "Mbps")]
        Mbps
    }
}
