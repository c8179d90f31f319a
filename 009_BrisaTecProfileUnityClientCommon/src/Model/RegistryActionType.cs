/*
 * Lists registry operations on values and keys, numbered 0 to 3.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of registry actions
    /// </summary>
    public enum RegistryActionType
    {
        /// <summary>
        /// The member WriteValue is labeled Create Value. It is 0, so an unset field holds it.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Create Value", Description = "")]
        WriteValue = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Delete Value", Description = "")]
        DeleteValue = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Add Key", Description = "")]
        AddKey = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Delete Key", Description = "")]
        DeleteKey = 3
    }
}
