/*
 * Bit flags marking whether a portability action saves, restores or does both: Save is 1, Restore
 * is 2 and Save | Restore is 3.
 */
using System;
using LW.Types;
using LwCommon.Utilities;
using BrisaTec.ProfileUnity.Common.Lib;
using System.DirectoryServices;
using System.Security.Principal;
using LW.Extensions;
using BrisaTec.ProfileUnity.Client.Lib;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    [Flags]
    public enum PortabilityActionFlag
    {
        /// <summary>
        /// No member is 0, so default(PortabilityActionFlag) has no name and has neither flag set.
        /// </summary>
        [EnumDescription(Name = "Save", Description = "")]
        Save = 1 << 0,
        [EnumDescription(Name = "Restore", Description = "")]
        Restore = 1 << 1
    }
}
