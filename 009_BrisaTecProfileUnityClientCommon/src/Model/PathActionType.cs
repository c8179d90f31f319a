/*
 * Chooses whether path entries are appended or overwritten. Append is 0, and therefore the default
 * for an unset field.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// How to handle path files
    /// </summary>
    public enum PathActionType
    {
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Append", Description = "")]
        Append = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Overwrite", Description = "")]
        Overwrite = 1
    }
}
