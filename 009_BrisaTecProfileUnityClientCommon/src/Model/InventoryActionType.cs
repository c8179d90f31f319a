/*
 * Selects how inventory data is sent: an XML file upload (0, the default) or a reporting server
 * (1, by position).
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum InventoryActionType
    {
        [EnumDescription(Name = "Upload XML File", Description = "")]
        XmlFile = 0,

        [EnumDescription(Name = "Use Reporting Server", Description = "")]
        ReportingServer
    }
}
