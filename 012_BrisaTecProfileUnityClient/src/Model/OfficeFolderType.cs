/*
 * Office application folder settings as 14 values, 0 to 13, with display names, grouped by
 * application in number order: Word 0 to 4, Excel 5 and 6, PowerPoint 7, Access 8, Visio 9,
 * Publisher 10 and 11, and Office-wide templates 12 and 13. WordSaveFolder is 0, so it is the
 * default. Adding a folder inside a group keeps that order only if later members are renumbered.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum OfficeFolderType
    {
        [EnumDescription(Name = "Word Save Folder", Description = "")]
        WordSaveFolder = 0,
        [EnumDescription(Name = "Word Clip Art Folder", Description = "")]
        WordClipArtFolder = 1,
        [EnumDescription(Name = "Word Tools Folder", Description = "")]
        WordToolsFolder = 2,
        [EnumDescription(Name = "Word AutoRecovery Folder", Description = "")]
        WordAutoRecoveryFolder = 3,
        [EnumDescription(Name = "Word Startup Folder", Description = "")]
        WordStartupFolder = 4,

        [EnumDescription(Name = "Excel Save Folder", Description = "")]
        ExcelSaveFolder = 5,
        [EnumDescription(Name = "Excel Alternate Startup Folder", Description = "")]
        ExcelAlternateStartupFolder = 6,

        /// <summary>
        /// The label writes Power Point as two words and the member name does not, so a lookup by
        /// label and one by name use different text.
        /// </summary>
        [EnumDescription(Name = "Power Point Save Folder", Description = "")]
        PowerPointSaveFolder = 7,

        [EnumDescription(Name = "Access Save Folder", Description = "")]
        AccessSaveFolder = 8,
        [EnumDescription(Name = "Visio Save Folder", Description = "")]
        VisioSaveFolder = 9,

        [EnumDescription(Name = "Publisher Publications Folder", Description = "")]
        PublisherPublicationsFolder = 10,
        [EnumDescription(Name = "Publisher Pictures Folder", Description = "")]
        PublisherPicturesFolder = 11,

        [EnumDescription(Name = "Office Templates Folder", Description = "")]
        OfficeTemplatesFolder = 12,
        [EnumDescription(Name = "Office Shared Templates Folder", Description = "")]
        OfficeSharedTemplatesFolder = 13
    }
}
