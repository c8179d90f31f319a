/*
 * Rules for existing files when a folder is redirected, with display names; NoChange is 0 and the
 * default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum FolderRedirectFileTransferRuleType
    {
        [EnumDescription(Name = "No Change", Description = "")]
        NoChange = 0,
        [EnumDescription(Name = "Copy to New Location", Description = "")]
        CopyToNewLocation = 1,
        [EnumDescription(Name = "Move to New Location", Description = "")]
        MoveToNewLocation = 2,
        [EnumDescription(Name = "Sync to New Location", Description = "")]
        SyncToNewLocation = 3,
        /// <summary>
        /// SyncOnly is the one rule whose label says the folder is not redirected, which sets it
        /// apart from CopyToNewLocation through SyncToNewLocation.
        /// </summary>
        [EnumDescription(Name = "Sync Only - Don't Redirect", Description = "")]
        SyncOnly = 4
    }
}
