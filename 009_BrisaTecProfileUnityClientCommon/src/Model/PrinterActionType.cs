/*
 * Lists printer actions: connect, disconnect, or disconnect all. Connect is 0, so an unset field
 * holds Connect.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The type of printer action
    /// </summary>
    public enum PrinterActionType
    {
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Connect", Description = "")]
        Connect = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Disconnect", Description = "")]
        Disconnect = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Disconnect All", Description = "")]
        DisconnectAll = 2
    }
}
