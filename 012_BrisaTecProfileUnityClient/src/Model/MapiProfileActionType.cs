/*
 * Create and delete actions for MAPI profiles, with display names. Values 0 to 2 are create
 * variants that differ in when creation is skipped. Values 3 to 5 are delete variants, reaching
 * from one profile to all. CreateProfile is 0, the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum MapiProfileActionType
    {
        [EnumDescription(Name = "Create Profile", Description = "")]
        CreateProfile = 0,
        [EnumDescription(Name = "Create - Only if No Profiles Exist", Description = "")]
        CreateOnlyWhenNoProfiles = 1,
        [EnumDescription(Name = "Create - Only if No Profile Exist with this Name", Description = "")]
        CreateOnlyWhenNoProfileWithSameName = 2,
        [EnumDescription(Name = "Delete Profile", Description = "")]
        DeleteProfile = 3,
        [EnumDescription(Name = "Delete All Profiles", Description = "")]
        DeleteAllProfiles = 4,
        [EnumDescription(Name = "Delete All Profiles - Except Default Profile", Description = "")]
        DeleteAllProfilesExceptDefault = 5
    }
}
