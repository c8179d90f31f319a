/*
 * Message box severity with display names, numbered Informational 0, Warning 1 and Error 2;
 * Informational is the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum MessageBoxStyleType
    {
        [EnumDescription(Name = "Informational", Description = "")]
        Informational = 0,
        [EnumDescription(Name = "Warning", Description = "")]
        Warning = 1,
        [EnumDescription(Name = "Error", Description = "")]
        Error = 2
    }
}
