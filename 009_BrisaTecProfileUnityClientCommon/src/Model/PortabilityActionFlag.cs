using System;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of portability actions
    /// </summary>
    [Flags]
    public enum PortabilityActionFlag
    {
        /// <summary>
        /// Bits can be combined. Save | Restore is 3. Zero has no named member and means neither
        /// action.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Save", Description = "")]
        Save = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Restore", Description = "")]
        Restore = 2,
        // Members the client code names (settled from its uses).
        None = 0,
        SaveAndRestore = Save | Restore
    }
}
