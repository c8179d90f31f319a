/*
 * Storage kind, VHD image or persistent disk, with display names; MsVhdImage is 0 and so the
 * default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum FlexAppStorageType
    {
        [EnumDescription(Name = "Microsoft VHD Image", Description = "")]
        MsVhdImage = 0,
        [EnumDescription(Name = "Persistent Disk", Description = "")]
        PersistentDisk = 1
    }
}
