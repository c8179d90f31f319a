/*
 * Chooses expandable (0) or fixed (1) virtual disks, each tagged with an EnumDescription display
 * name.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum VirtualDiskType
    {
        [EnumDescription(Name = "Expandable", Description = "")]
        Expandable,
        [EnumDescription(Name = "Fixed", Description = "")]
        Fixed
    }
}
