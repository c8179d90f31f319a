/*
 * Writes a BrisatecElevationServiceXml object to a file as UTF-8 XML with XmlSerializer, and reads
 * it back the same way. The nested writer makes the XML declaration name UTF-8.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
    class BrisatecElevationServiceSerializer : IBrisatecElevationServiceSerializer
    {
        readonly ILogManager _logManager;

        public BrisatecElevationServiceSerializer(ILogManager logManager)
        {
            _logManager = logManager;
        }

        [Log(Args = true)]
        public virtual void Serialize(BrisatecElevationServiceXml brisatecElevationServiceXml, string file)
        {
            var serializer = new XmlSerializer(typeof(BrisatecElevationServiceXml));
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding the
            // xmlns:xsi and xmlns:xsd declarations to the root element.
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, brisatecElevationServiceXml, namespaces);
                var xmlString = writer.ToString();
                File.WriteAllText(file, xmlString, Encoding.UTF8);
            }
        }

        [Log(Args = true)]
        public virtual BrisatecElevationServiceXml Deserialize(string file)
        {
            var serializer = new XmlSerializer(typeof(BrisatecElevationServiceXml));
            // StreamReader detects a byte order mark and otherwise reads UTF-8, which matches what
            // Serialize writes.
            using (var reader = new StreamReader(file))
            {
                return (BrisatecElevationServiceXml)serializer.Deserialize(reader);
            }
        }

        sealed class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// StringWriter reports UTF-16 by default, and XmlSerializer copies that into the
            /// encoding attribute of the XML declaration; reporting UTF-8 keeps the declaration
            /// consistent with the bytes File.WriteAllText writes.
            /// </summary>
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
