/*
 * Where inventory results go, an uploaded XML file or a reporting server; XmlFile is 0 and the
 * default.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum InventoryActionType
    {
        [EnumDescription(Name = "Upload XML File", Description = "")]
        XmlFile = 0,
        [EnumDescription(Name = "Use Reporting Server", Description = "")]
        ReportingServer = 1
    }
}
