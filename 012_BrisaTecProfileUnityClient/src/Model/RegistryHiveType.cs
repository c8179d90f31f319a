/*
 * The registry root keys a registry setting can address, displayed by their full HKEY_ names.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RegistryHiveType
    {
        /// <summary>
        /// LocalMachine is 0 and CurrentUser is 4, unlike PortabilityRegistryHiveType, where
        /// CurrentUser is 0. A numeric cast between the two therefore does not keep the hive.
        /// </summary>
        [EnumDescription(Name = "HKEY_LOCAL_MACHINE", Description = "")]
        LocalMachine = 0,
        [EnumDescription(Name = "HKEY_USERS", Description = "")]
        Users = 1,
        [EnumDescription(Name = "HKEY_CURRENT_CONFIG", Description = "")]
        CurrentConfig = 2,
        [EnumDescription(Name = "HKEY_CLASSES_ROOT", Description = "")]
        ClassesRoot = 3,
        [EnumDescription(Name = "HKEY_CURRENT_USER", Description = "")]
        CurrentUser = 4
    }
}
