/*
 * Action choices with display names from EnumDescription; values are implicit, so Create is 0 and
 * DeleteAllProU is 3.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum ActionType
    {
        [EnumDescription(Name = "Create")]
        Create,

        [EnumDescription(Name = "Delete")]
        Delete,

        [EnumDescription(Name = "Delete All")]
        DeleteAll,

        [EnumDescription(Name = "Delete All (ProU)")]
        DeleteAllProU
    }
}
