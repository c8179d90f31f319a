/*
 * Lists RDP connection speed choices, numbered 0 to 8. The first four run from the slowest modem
 * up to LAN, and the later entries add further ranges after them.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type represting the different kinds of rules for the network connection in RDP sessions
    /// </summary>
    public enum RdpBandwidthType
    {
        /// <summary>
        /// Modem28K is 0, so an unset field selects the slowest choice rather than automatic
        /// detection.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Modem (28.8 Kbps)", Description = "")]
        Modem28K = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Modem (56 Kbps)", Description = "")]
        Modem56K = 1,
        
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Broadband (128Kbps - 1.5 Mbps)", Description = "")]
        Broadband = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LAN (10Mbps or higher)", Description = "")]
        Lan = 3,

        /// <summary>
        /// Entries 4 to 7 come after Lan in value, though their labels describe slower or
        /// higher-latency links, so comparing values does not compare bandwidth.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Low-speed broadband (256 kpbs - 2 Mpbs)", Description = "")]
        LowSpeedBroadband = 4,
        
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Satellite (2 Mpbs - 16 Mpbs with high latency)", Description = "")]
        Satellite = 5,
        
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "High-speed broadband (2 Mpbs - 10 Mpbs)", Description = "")]
        HighSpeedBroadband = 6,
        
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "WAN (10Mbps or higher with high latency)", Description = "")]
        Wan = 7,

        /// <summary>
        /// DetectAutomatically has the highest value, 8, and is not the default.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Detect connection quality automatically", Description = "")]
        DetectAutomatically = 8
    }
}
