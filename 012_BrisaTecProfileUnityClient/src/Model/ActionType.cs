/*
 * Lists the create and delete actions as fixed values 0 to 3. Each value carries a display name
 * through EnumDescription.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum ActionType
    {
        [EnumDescription(Name = "Create", Description = "")]
        Create = 0,

        [EnumDescription(Name = "Delete", Description = "")]
        Delete = 1,

        [EnumDescription(Name = "Delete All", Description = "")]
        DeleteAll = 2,

        [EnumDescription(Name = "Delete All (ProU)", Description = "")]
        DeleteAllProU = 3
      }
}
