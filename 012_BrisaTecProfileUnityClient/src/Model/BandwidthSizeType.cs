/*
 * Selects the unit of a bandwidth value, with Kbps as 0 and Mbps as 1.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum BandwidthSizeType
    {
        [EnumDescription(Name = "Kbps", Description = "")]
        Kbps = 0,

        [EnumDescription(Name = "Mbps", Description = "")]
        Mbps = 1
    }
}
