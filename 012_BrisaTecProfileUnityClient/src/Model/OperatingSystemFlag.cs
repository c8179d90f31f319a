/*
 * Bit flags that name Windows client and server releases, so one value can select several at once.
 * Each member except All owns a single bit, from 1 << 0 up to 1 << 14, and has an EnumDescription
 * display name.
 */
using System;
using LW.Types;
using LwCommon.Utilities;
using BrisaTec.ProfileUnity.Common.Lib;
using System.DirectoryServices;
using System.Security.Principal;
using LW.Extensions;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using LwWpC.DataAccess;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    [Flags]
    public enum OperatingSystemFlag
    {
        /// <summary>
        /// All is 0, the value with no bits set. Enum.HasFlag(All) is therefore true for every
        /// value, and All cannot be picked out by bit masking.
        /// </summary>
        [EnumDescription(Name = "All", Description = "")]
        All = 0,
        [EnumDescription(Name = "2000", Description = "")]
        Win2000 = 1 << 0,
        [EnumDescription(Name = "XP", Description = "")]
        WinXp = 1 << 1,
        [EnumDescription(Name = "2003", Description = "")]
        Win2003 = 1 << 2,
        [EnumDescription(Name = "Vista", Description = "")]
        WinVista = 1 << 3,
        [EnumDescription(Name = "2008", Description = "")]
        Win2008 = 1 << 4,
        [EnumDescription(Name = "7", Description = "")]
        Win7 = 1 << 5,
        [EnumDescription(Name = "2012", Description = "")]
        Win2012 = 1 << 6,
        [EnumDescription(Name = "8", Description = "")]
        Win8 = 1 << 7,
        [EnumDescription(Name = "8.1", Description = "")]
        Win81 = 1 << 8,
        [EnumDescription(Name = "2012 R2", Description = "")]
        Win2012R2 = 1 << 9,
        /// <summary>
        /// From this member on, the attributes give only Name. As an example, Win7 | Win10 combines
        /// to 32 + 1024 = 1056.
        /// </summary>
        [EnumDescription(Name = "10")]
        Win10 = 1 << 10,
        [EnumDescription(Name = "2016")]
        Win2016 = 1 << 11,
        [EnumDescription(Name = "2019")]
        Win2019 = 1 << 12,
        [EnumDescription(Name = "11")]
        Win11 = 1 << 13,
        [EnumDescription(Name = "2022")]
        Win2022 = 1 << 14
    }
}
