namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of privilege elevation rules - Allow or Deny
    /// </summary>
    public enum PrivilegeElevationActionType
    {
        /// <summary>
        /// Zero is Allow, so an unset action on a rule allows elevation rather than denying it.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Allow", Description = "")]
        Allow = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Deny", Description = "")]
        Deny = 1
    }
}
