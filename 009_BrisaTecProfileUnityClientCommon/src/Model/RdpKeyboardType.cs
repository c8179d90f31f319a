using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// An enumerated data type of the different kinds of keyboard redirection rules for RDP sessions
    /// </summary>
    public enum RdpKeyboardType
    {
        /// <summary>
        /// Zero is Local, so keyboard combinations stay on this machine by default.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On this Machine", Description = "")]
        Local = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "On Remote Machine", Description = "")]
        Remote = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Only In Full Screen Mode", Description = "")]
        FullScreenOnly = 2,
    }
}
