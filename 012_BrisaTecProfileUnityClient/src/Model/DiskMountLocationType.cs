/*
 * Whether a disk is mounted to a drive letter or to a path; DriveLetter is 0 and so the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum DiskMountLocationType
    {
        [EnumDescription(Name = "Mount to Drive Letter", Description = "")]
        DriveLetter = 0,
        [EnumDescription(Name = "Mount to Path", Description = "")]
        Path = 1
    }
}
