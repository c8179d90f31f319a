/*
 * Writes and reads version 1 package files with XmlSerializer. Serialize builds the XML in a
 * string writer that reports UTF-8, drops the default xsi and xsd namespace declarations, and
 * writes the text as UTF-8 with a byte order mark, so the declaration matches the bytes.
 * Deserialize uses StreamReader's default UTF-8 decoding with byte-order-mark detection.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    internal class PackageXmlV1Serializer
    {
        public static void Serialize(PackageXmlV1 obj, string file)
        {
            var xmlSerializer = new XmlSerializer(typeof(PackageXmlV1));

            var xmlNamespaces = new XmlSerializerNamespaces();
            xmlNamespaces.Add(string.Empty, string.Empty);

            using (var writer = new Utf8StringWriter())
            {
                xmlSerializer.Serialize(writer, obj, xmlNamespaces);
                var x = writer.ToString();
                File.WriteAllText(file, x, Encoding.UTF8);
            }
        }

        public static PackageXmlV1 Deserialize(string file)
        {
            var xmlSerializer = new XmlSerializer(typeof(PackageXmlV1));

            using (var reader = new StreamReader(file))
            {
                var o = (PackageXmlV1) xmlSerializer.Deserialize(reader);
                return o;
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
