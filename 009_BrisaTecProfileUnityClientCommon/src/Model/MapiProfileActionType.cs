/*
 * Lists MAPI profile actions numbered 0 to 5 by position: three create variants that differ in
 * when they apply, then three delete variants ranging from one profile to all, or all but the
 * default. CreateProfile is 0 and the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum MapiProfileActionType
    {
        [EnumDescription(Name = "Create Profile", Description = "")]
        CreateProfile = 0,

        [EnumDescription(Name = "Create - Only if No Profiles Exist", Description = "")]
        CreateOnlyWhenNoProfiles,

        [EnumDescription(Name = "Create - Only if No Profile Exist with this Name", Description = "")]
        CreateOnlyWhenNoProfileWithSameName,

        [EnumDescription(Name = "Delete Profile", Description = "")]
        DeleteProfile,

        [EnumDescription(Name = "Delete All Profiles", Description = "")]
        DeleteAllProfiles,

        [EnumDescription(Name = "Delete All Profiles - Except Default Profile", Description = "")]
        DeleteAllProfilesExceptDefault,
    }
}
