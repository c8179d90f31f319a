/*
 * Lists the Office releases a setting can target, each paired through EnumDescription with a
 * display name; every Description is empty.
 */
using LwCommon.Utilities;
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum OfficeVersionType
    {
        /// <summary>
        /// AutoDetect is 0, so a default-initialized field of this type holds it. The later members
        /// rise from 1 to 9 in release order, so Office2010 (7) compares greater than Office2007
        /// (6).
        /// </summary>
        [EnumDescription(Name = "Auto Detect", Description = "")]
        AutoDetect = 0,
        [EnumDescription(Name = "Office 95", Description = "")]
        Office95 = 1,
        [EnumDescription(Name = "Office 97", Description = "")]
        Office97 = 2,
        [EnumDescription(Name = "Office 2000", Description = "")]
        Office2000 = 3,
        [EnumDescription(Name = "Office XP", Description = "")]
        OfficeXp = 4,
        [EnumDescription(Name = "Office 2003", Description = "")]
        Office2003 = 5,
        [EnumDescription(Name = "Office 2007", Description = "")]
        Office2007 = 6,
        [EnumDescription(Name = "Office 2010", Description = "")]
        Office2010 = 7,
        [EnumDescription(Name = "Office 2013", Description = "")]
        Office2013 = 8,
        [EnumDescription(Name = "Office 2016", Description = "")]
        Office2016 = 9
    }
}
