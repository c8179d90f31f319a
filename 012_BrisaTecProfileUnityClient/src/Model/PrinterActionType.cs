/*
 * Selects a printer action: connect a printer, disconnect one, or disconnect all. Connect is 0 and
 * therefore the default value, and EnumDescription supplies the display names.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PrinterActionType
    {
        [EnumDescription(Name = "Connect", Description = "")]
        Connect = 0,
        [EnumDescription(Name = "Disconnect", Description = "")]
        Disconnect = 1,
        [EnumDescription(Name = "Disconnect All", Description = "")]
        DisconnectAll = 2
    }
}
