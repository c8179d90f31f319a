/*
 * Tells whether a disk is mounted to a drive letter (0, the default) or to a path (1).
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum DiskMountLocationType
    {
        [EnumDescription(Name = "Mount to Drive Letter", Description = "")]
        DriveLetter = 0,

        [EnumDescription(Name = "Mount to Path", Description = "")]
        Path = 1
    }
}
