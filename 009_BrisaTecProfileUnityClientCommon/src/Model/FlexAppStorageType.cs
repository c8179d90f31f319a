/*
 * Picks the storage kind: a VHD image (0, the default) or a persistent disk (1).
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum FlexAppStorageType
    {
        [EnumDescription(Name = "Microsoft VHD Image", Description = "")]
        MsVhdImage = 0,

        [EnumDescription(Name = "Persistent Disk", Description = "")]
        PersistentDisk = 1
    }
}
