/*
 * How much of the registry a setting covers: a whole tree, a key, or a single value. Tree is 0,
 * the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RegistryScopeType
    {
        [EnumDescription(Name = "Tree", Description = "")]
        Tree = 0,
        [EnumDescription(Name = "Key", Description = "")]
        Key = 1,
        [EnumDescription(Name = "Value", Description = "")]
        Value = 2,
    }
}
