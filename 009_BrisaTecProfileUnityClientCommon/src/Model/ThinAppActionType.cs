using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ThinAppActionType
    /// </summary>
    public enum ThinAppActionType
    {
        /// <summary>
        /// Network is 0 and so the default action. Member names are shorter than the display names,
        /// which add "Run from".
        /// </summary>
        [EnumDescription(Name = "Run from Network", Description = "")]
        Network = 0,

        [EnumDescription(Name = "Run from Local Cache", Description = "")]
        LocalCache = 1,

        [EnumDescription(Name = "Remove", Description = "")]
        Remove = 2,
        // Members the client code names (settled from its uses).
        Sync = 3
    }
}
