/*
 * Scope of an environment variable, user or system, with display names; User is 0 and the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum EnvironmentVariableType
    {
        [EnumDescription(Name = "User", Description = "")]
        User = 0,
        [EnumDescription(Name = "System", Description = "")]
        System = 1
    }
}
