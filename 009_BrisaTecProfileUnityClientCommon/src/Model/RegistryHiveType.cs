/*
 * Lists the registry root hives by their full HKEY_ names, numbered 0 to 4.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of Registry Hives
    /// </summary>
    public enum RegistryHiveType
    {
        /// <summary>
        /// LocalMachine is 0 and CurrentUser is last at 4. These numbers differ from the .NET
        /// RegistryHive values, so conversion to that type needs a mapping rather than a cast.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HKEY_LOCAL_MACHINE", Description = "")]
        LocalMachine = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HKEY_USERS", Description = "")]
        Users = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HKEY_CURRENT_CONFIG", Description = "")]
        CurrentConfig = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HKEY_CLASSES_ROOT", Description = "")]
        ClassesRoot = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HKEY_CURRENT_USER", Description = "")]
        CurrentUser = 4
    }
}
