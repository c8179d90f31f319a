/*
 * Lists the Office folder-path settings, one per application and purpose. Each member has an
 * EnumDescription attribute whose Name gives a readable label and whose Description is empty.
 * Values run without gaps from 0 to 13, so each integer in that range maps to exactly one member.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// An enumerated data type of the types of folders (directory) paths for Microsoft Office files
    /// </summary>
    public enum OfficeFolderType
    {
        /// <summary>
        /// Word has five entries, 0 through 4. A value stored as an integer depends on these
        /// numbers, so reordering or renumbering members would change the meaning of previously
        /// stored settings.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Word Save Folder", Description = "")]
        WordSaveFolder = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Word Clip Art Folder", Description = "")]
        WordClipArtFolder = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Word Tools Folder", Description = "")]
        WordToolsFolder = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Word AutoRecovery Folder", Description = "")]
        WordAutoRecoveryFolder = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Word Startup Folder", Description = "")]
        WordStartupFolder = 4,

        /// <summary>
        /// Excel takes 5 and 6. PowerPoint, Access and Visio follow with one entry each at 7 to 9,
        /// and Publisher takes 10 and 11.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Excel Save Folder", Description = "")]
        ExcelSaveFolder = 5,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Excel Alternate Startup Folder", Description = "")]
        ExcelAlternateStartupFolder = 6,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Power Point Save Folder", Description = "")]
        PowerPointSaveFolder = 7,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Access Save Folder", Description = "")]
        AccessSaveFolder = 8,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Visio Save Folder", Description = "")]
        VisioSaveFolder = 9,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Publisher Publications Folder", Description = "")]
        PublisherPublicationsFolder = 10,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Publisher Pictures Folder", Description = "")]
        PublisherPicturesFolder = 11,

        /// <summary>
        /// By their labels, the last two entries belong to Office templates in general rather than
        /// to a single application.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office Templates Folder", Description = "")]
        OfficeTemplatesFolder = 12,

        /// <summary>
        /// This is the highest value, 13. A folder type appended after it would take 14 and leave
        /// existing numbers unchanged.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office Shared Templates Folder", Description = "")]
        OfficeSharedTemplatesFolder = 13
    }
}
