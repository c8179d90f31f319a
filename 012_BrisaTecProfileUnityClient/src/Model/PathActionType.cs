/*
 * Picks between appending and overwriting for a path action; Append is 0 and so the default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PathActionType
    {
        [EnumDescription(Name = "Append", Description = "")]
        Append = 0,
        [EnumDescription(Name = "Overwrite", Description = "")]
        Overwrite = 1
    }
}
