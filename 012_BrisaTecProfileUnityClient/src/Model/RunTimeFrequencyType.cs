/*
 * How often something runs: at every logon, once a day, or only once. The last two are each split
 * into per-computer and per-user variants by display name.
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
    public enum RunTimeFrequencyType
    {
        /// <summary>
        /// EveryLogon is 0 and so the default. Each computer variant is numbered one below its user
        /// twin, for example ComputerOneTime is 3 and UserOneTime is 4.
        /// </summary>
        [EnumDescription(Name = "Every Logon", Description = "")]
        EveryLogon = 0,
        [EnumDescription(Name = "Once Per Day (Computer)", Description = "")]
        ComputerOncePerDay = 1,
        [EnumDescription(Name = "Once Per Day (User)", Description = "")]
        UserOncePerDay = 2,
        [EnumDescription(Name = "One Time (Computer)", Description = "")]
        ComputerOneTime = 3,
        [EnumDescription(Name = "One Time (User)", Description = "")]
        UserOneTime = 4,
    }
}
