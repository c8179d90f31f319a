/*
 * Actions on an INI file, with display names. WriteValue is labeled "Create Value", so its name
 * and label differ, and as 0 it is the default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum IniFileActionType
    {
        [EnumDescription(Name = "Create Value", Description = "")]
        WriteValue = 0,
        [EnumDescription(Name = "Delete Value", Description = "")]
        DeleteValue = 1,
        [EnumDescription(Name = "Delete Section", Description = "")]
        DeleteSection = 2
    }
}
