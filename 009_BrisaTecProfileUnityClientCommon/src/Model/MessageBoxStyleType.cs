/*
 * Sets the message box severity, Informational (0, the default), Warning (1) or Error (2), with
 * values assigned by position.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum MessageBoxStyleType
    {
        [EnumDescription(Name = "Informational", Description = "")]
        Informational = 0,

        [EnumDescription(Name = "Warning", Description = "")]
        Warning,

        [EnumDescription(Name = "Error", Description = "")]
        Error
    }
}
