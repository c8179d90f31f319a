/*
 * Two hives used for portability. CurrentUser is 0 here but 4 in RegistryHiveType, so a numeric
 * cast between the two enums does not keep the hive.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PortabilityRegistryHiveType
    {
        [EnumDescription(Name = "HKCU", Description = "")]
        CurrentUser = 0,
        [EnumDescription(Name = "HKLM", Description = "")]
        LocalMachine = 1,
    }
}
