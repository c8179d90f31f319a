/*
 * Lists INI file actions numbered 0 to 2; WriteValue is shown with the Name "Create Value", so
 * member name and display name differ.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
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
