using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represting the different kinds of rules for the color depth for  RDP sessions
    /// </summary>
    public enum RdpColorDepthType
    {
        /// <summary>
        /// The values 0 to 4 rise with the colour depth. Bit counts run 8, 15, 16, 24 and 32, and
        /// 256 colours equals 8 bits.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "256 Colors", Description = "")]
        D256Colors = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "High Color (15 Bit)", Description = "")]
        D15Bit = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "High Color (16 Bit)", Description = "")]
        D16Bit = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "True Color (24 Bit)", Description = "")]
        D24Bit = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Highest Color (32 Bit)", Description = "")]
        D32Bit = 4,
    }
}
