/*
 * Registry edits a rule can make: create or delete a value, and add or delete a key.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RegistryActionType
    {
        /// <summary>
        /// The member is named WriteValue, though its display name reads Create Value; it is 0 and
        /// so the default action.
        /// </summary>
        [EnumDescription(Name = "Create Value", Description = "")]
        WriteValue = 0,
        [EnumDescription(Name = "Delete Value", Description = "")]
        DeleteValue = 1,
        [EnumDescription(Name = "Add Key", Description = "")]
        AddKey = 2,
        [EnumDescription(Name = "Delete Key", Description = "")]
        DeleteKey = 3
    }
}
