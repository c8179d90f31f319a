/*
 * Holds one file association record; XmlAttribute makes each property serialize as an XML
 * attribute rather than a child element.
 */
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Module.FileAssociationBackup
{
    public class Association
    {
        [XmlAttribute]
        public string Identifier { get; set; }

        [XmlAttribute]
        public string ProgId { get; set; }

        [XmlAttribute]
        public string ApplicationName { get; set; }
    }
}
