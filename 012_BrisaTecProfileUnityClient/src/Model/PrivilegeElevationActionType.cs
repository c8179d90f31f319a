/*
 * Whether a privilege elevation rule allows or denies; Allow is 0, so a default value is Allow.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PrivilegeElevationActionType
    {
        [EnumDescription(Name = "Allow", Description = "")]
        Allow = 0,
        [EnumDescription(Name = "Deny", Description = "")]
        Deny = 1
    }
}
