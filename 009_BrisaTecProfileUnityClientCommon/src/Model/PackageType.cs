/*
 * Lists the kinds of profile package, numbered 0 to 9 without gaps. The label for each member
 * comes from the Name in its EnumDescription attribute.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type of the different kinds of profile packages
    /// </summary>
    public enum PackageType
    {
        /// <summary>
        /// Vhd is 0, so a field left at its default holds Vhd rather than an empty choice.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "VHD", Description = "")]
        Vhd = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Local Disk", Description = "")]
        LocalDisk = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "FlexDisk", Description = "")]
        FlexDisk = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Cloud", Description = "")]
        Cloud = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LwCloud", Description = "")]
        LwCloud = 4,

        /// <summary>
        /// The member name VhdxO is shorter than its label, which reads Vhdx Optimized.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Vhdx Optimized", Description = "")]
        VhdxO = 5,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "FlexApp", Description = "")]
        FlexApp = 6,

        /// <summary>
        /// Entries 7 to 9 add ManageIt variants, plain and combined with Cloud and LwCloud. C#
        /// allows the trailing comma after the last member.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "ManageIt", Description = "")]
        ManageIt = 7,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Cloud ManageIt", Description = "")]
        CloudManageIt = 8,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LwCloud ManageIt", Description = "")]
        LwCloudManageIt = 9,
    }
}
