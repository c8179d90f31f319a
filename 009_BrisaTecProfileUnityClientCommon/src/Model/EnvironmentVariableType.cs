/*
 * Picks the user (0, the default) or system (1) scope for an environment variable entry.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum EnvironmentVariableType
    {
        [EnumDescription(Name = "User", Description = "")]
        User = 0,

        [EnumDescription(Name = "System", Description = "")]
        System = 1
    }
}
