/*
 * Lists the printer ports LPT1 to LPT9 plus None, each with its EnumDescription display name.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PrinterPortType
    {
        /// <summary>
        /// None is 0, the default, and each LptN member has the value N, so Lpt3 casts to 3 and the
        /// port number can be read straight from the integer.
        /// </summary>
        [EnumDescription(Name = "None", Description = "")]
        None = 0,
        [EnumDescription(Name = "LPT1", Description = "")]
        Lpt1 = 1,
        [EnumDescription(Name = "LPT2", Description = "")]
        Lpt2 = 2,
        [EnumDescription(Name = "LPT3", Description = "")]
        Lpt3 = 3,
        [EnumDescription(Name = "LPT4", Description = "")]
        Lpt4 = 4,
        [EnumDescription(Name = "LPT5", Description = "")]
        Lpt5 = 5,
        [EnumDescription(Name = "LPT6", Description = "")]
        Lpt6 = 6,
        [EnumDescription(Name = "LPT7", Description = "")]
        Lpt7 = 7,
        [EnumDescription(Name = "LPT8", Description = "")]
        Lpt8 = 8,
        [EnumDescription(Name = "LPT9", Description = "")]
        Lpt9 = 9
    }
}
