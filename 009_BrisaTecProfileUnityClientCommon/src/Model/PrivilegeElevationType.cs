/*
 * Distinguishes installer elevation from application elevation. Installer is 0, so it is the value
 * of an unset field.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of privilege elevation actions
    /// </summary>
    public enum PrivilegeElevationType
    {
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Installer", Description = "")]
        Installer = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Application", Description = "")]
        Application = 1
    }
}
