using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// An enumerated data type to represent the type of redirection for a setting (Folder or Portability action)
    /// </summary>
    public enum RedirectionType
    {
        /// <summary>
        /// Zero is Hard Redirect, the default type for folder and portability settings.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Hard Redirect", Description = "")]
        HardRedirect = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Soft Redirect", Description = "")]
        SoftRedirect = 1,
    }
}
