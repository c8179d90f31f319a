/*
 * RDP color depth choices from 256 colors to 32 bit. The values are positions 0 to 4, not bit
 * counts, so D24Bit is 3 rather than 24.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpColorDepthType
    {
        [EnumDescription(Name = "256 Colors", Description = "")]
        D256Colors = 0,
        [EnumDescription(Name = "High Color (15 Bit)", Description = "")]
        D15Bit = 1,
        [EnumDescription(Name = "High Color (16 Bit)", Description = "")]
        D16Bit = 2,
        [EnumDescription(Name = "True Color (24 Bit)", Description = "")]
        D24Bit = 3,
        [EnumDescription(Name = "Highest Color (32 Bit)", Description = "")]
        D32Bit = 4
    }
}
