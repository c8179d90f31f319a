/*
 * Names the kinds of storage a package can use, from VHD and local disk to the two cloud variants,
 * with display names from EnumDescription.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PackageType
    {
        /// <summary>
        /// Vhd is 0, so a default-initialized field holds Vhd rather than an unset marker.
        /// </summary>
        [EnumDescription(Name = "VHD", Description = "")]
        Vhd = 0,
        [EnumDescription(Name = "Local Disk", Description = "")]
        LocalDisk = 1,
        [EnumDescription(Name = "FlexDisk", Description = "")]
        FlexDisk = 2,
        [EnumDescription(Name = "Cloud", Description = "")]
        Cloud = 3,
        [EnumDescription(Name = "LwCloud", Description = "")]
        LwCloud = 4,
    }
}
