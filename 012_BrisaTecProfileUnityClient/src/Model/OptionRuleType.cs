/*
 * Three-way setting for an option: leave it as it is, turn it off or turn it on, with display
 * names attached by EnumDescription.
 */
using LW.Types;
using LwCommon.Utilities;
using BrisaTec.ProfileUnity.Common.Lib;
using System.DirectoryServices;
using System.Security.Principal;
using LW.Extensions;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum OptionRuleType
    {
        /// <summary>
        /// NoChange is 0, so a default-initialized field of this type holds NoChange.
        /// </summary>
        [EnumDescription(Name = "No Change", Description = "")]
        NoChange = 0,
        [EnumDescription(Name = "Disable", Description = "")]
        Disable = 1,
        [EnumDescription(Name = "Enable", Description = "")]
        Enable = 2
    }
}
