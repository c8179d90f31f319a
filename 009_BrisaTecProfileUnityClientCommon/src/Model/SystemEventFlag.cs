/*
 * Flags enum in which LogonLogoff is bit 1 and TriggerPoints is bit 2, so the two OR to 3. All is
 * 0, so HasFlag(All) is true for every value.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     SystemEventFlag
    /// </summary>
    [Flags]
    public enum SystemEventFlag
    {
        [EnumDescription(Name = "All", Description = "")]
        All = 0x00,

        [EnumDescription(Name = "Logon / Logoff", Description = "")] LogonLogoff = 0x01,
        [EnumDescription(Name = "Trigger Points", Description = "")] TriggerPoints = 0x02
    } 
}
