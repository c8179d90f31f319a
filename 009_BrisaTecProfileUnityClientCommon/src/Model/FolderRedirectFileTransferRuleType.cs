/*
 * Selects what happens to existing files when a folder's location changes, numbered 0 to 4.
 * NoChange is 0 and the default; SyncOnly, per its Name, syncs without redirecting, unlike the
 * copy, move and sync options before it.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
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

        [EnumDescription(Name = "Sync Only - Don't Redirect", Description = "")]
        SyncOnly = 4
    }
}
