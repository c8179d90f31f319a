/*
 * Connection speed choices for an RDP session, each display name spelling out the speed range it
 * stands for.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RdpBandwidthType
    {
        /// <summary>
        /// The values are not ordered by speed: Lan is 3 yet LowSpeedBroadband is 4, so a numeric
        /// comparison gives no faster-or-slower ranking.
        /// </summary>
        [EnumDescription(Name = "Modem (28.8 Kbps)", Description = "")]
        Modem28K = 0,
        [EnumDescription(Name = "Modem (56 Kbps)", Description = "")]
        Modem56K = 1,
        [EnumDescription(Name = "Broadband (128Kbps - 1.5 Mbps)", Description = "")]
        Broadband = 2,
        [EnumDescription(Name = "LAN (10Mbps or higher)", Description = "")]
        Lan = 3,
        [EnumDescription(Name = "Low-speed broadband (256 kpbs - 2 Mpbs)", Description = "")]
        LowSpeedBroadband = 4,
        [EnumDescription(Name = "Satellite (2 Mpbs - 16 Mpbs with high latency)", Description = "")]
        Satellite = 5,
        [EnumDescription(Name = "High-speed broadband (2 Mpbs - 10 Mpbs)", Description = "")]
        HighSpeedBroadband = 6,
        [EnumDescription(Name = "WAN (10Mbps or higher with high latency)", Description = "")]
        Wan = 7,
        /// <summary>
        /// DetectAutomatically, which is 8, is the only member with no fixed speed range.
        /// </summary>
        [EnumDescription(Name = "Detect connection quality automatically", Description = "")]
        DetectAutomatically = 8,
    }
}
