/*
 * Chooses between two alias kinds: Simple at 0, which is also the type's default value, and
 * Advanced at 1.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     UserDefinedAliasType
    /// </summary>
    public enum UserDefinedAliasType
    {
        [EnumDescription(Name = "Simple Alias", Description = "")]
        Simple = 0,

        [EnumDescription(Name = "Advanced Alias", Description = "")]
        Advanced = 1
    }
}
