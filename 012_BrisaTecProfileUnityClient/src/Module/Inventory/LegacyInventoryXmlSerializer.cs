/*
 * Converts a LegacyInventoryXml to a UTF-8 XML file and reads one back, using one XmlSerializer
 * per instance. Serialize builds the whole document in memory before writing the file.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Module.Inventory
{
    internal class LegacyInventoryXmlSerializer
    {
        private readonly XmlSerializer _xmlSerializer = new(typeof(LegacyInventoryXml));

        public void Serialize(LegacyInventoryXml obj, string file)
        {
            var ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace stop the serializer from adding the default xsi and
            // xsd namespace declarations to the root element.
            ns.Add("", "");

            using var sw = new Utf8StringWriter();

            _xmlSerializer.Serialize(sw, obj, ns);

            var s = sw.ToString();
            File.WriteAllText(file, s, Encoding.UTF8);
        }

        public LegacyInventoryXml Deserialize(string file)
        {
            using var reader = new StreamReader(File.OpenRead(file));

            return (LegacyInventoryXml)_xmlSerializer.Deserialize(reader);
        }

        // Required to guarantee that the XML prolog emits "utf-8" rather than "utf-16":
        // https://stackoverflow.com/questions/957783/why-does-xmltextwriter-always-use-utf-16-in-the-xml-header
        internal sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
