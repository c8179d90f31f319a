using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// DeleteAllProU is shown with the label "Delete All (ProU)".
    /// </summary>
    public enum ActionType
    {
        [EnumDescription(Name = "Create")]
        Create,

        [EnumDescription(Name = "Delete")]
        Delete,

        [EnumDescription(Name = "Delete All")]
        DeleteAll,

        [EnumDescription(Name = "Delete All (ProU)")]
        DeleteAllProU,
        // Members the client code names (settled from its uses, issue 8).
        Pinned = 4,
        UnPinned = 5
    }
}
