/*
 * Lists the ways a privilege elevation rule can match, numbered 0 to 5, with Contains at 0 as the
 * default.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The type of privilege elevation match for rules
    /// </summary>
    public enum PrivilegeElevationMatchType
    {
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Contains", Description = "")]
        Contains = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Equals", Description = "")]
        Equals = 1,

        /// <summary>
        /// Values are not grouped by kind. Hash at 2 lies between the text matches, and Signed
        /// comes last at 5.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Hash", Description = "")]
        Hash = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Starts With", Description = "")]
        StartsWith = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Ends With", Description = "")]
        EndsWith = 4,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Signed", Description = "")]
        Signed = 5
    }
}
