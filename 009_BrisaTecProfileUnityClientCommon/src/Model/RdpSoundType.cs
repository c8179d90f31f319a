using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// An enumerated data type of the different kinds of audio session playback rules for RDP sessions
    /// </summary>
    public enum RdpSoundType
    {
        /// <summary>
        /// Zero is Local, so audio is brought to this machine by default. The numbers follow the
        /// display order.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Bring to this Machine", Description = "")]
        Local = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Do Not Play", Description = "")]
        DoNotPlay = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Leave at Remote Machine", Description = "")]
        Remote =2
    }
}
