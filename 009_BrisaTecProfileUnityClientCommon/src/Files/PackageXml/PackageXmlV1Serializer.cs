/*
 * Writes and reads version 1 package files with XmlSerializer, producing UTF-8 text without
 * namespace declarations.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    // ReSharper disable once InconsistentNaming
    internal class PackageXmlV1Serializer
    {
        /// <summary>
        /// StringWriter reports UTF-16, which XmlSerializer would put into the XML declaration.
        /// Overriding it makes the declaration say utf-8, matching the bytes written to disk.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            // Use UTF8 encoding
            public override Encoding Encoding => Encoding.UTF8;
        }

        public static void Serialize(PackageXmlV1 obj, string file)
        {
            var serializer = new XmlSerializer(typeof(PackageXmlV1));

            // Remove namespaces so we get basic node names, otherwise MSOffice chokes on files
            var ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace stop XmlSerializer from adding its default xsi and xsd
            // declarations on the root.
            ns.Add("", "");

            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, obj, ns);
                var serialized = writer.ToString();
                // Encoding.UTF8 writes a byte order mark before the text.
                File.WriteAllText(file, serialized, Encoding.UTF8);
            }
        }

        public static PackageXmlV1 Deserialize(string file)
        {
            var serializer = new XmlSerializer(typeof(PackageXmlV1));
            // Decoded as UTF-8 unless a byte order mark says otherwise. Unlike the version 2
            // reader, this one has no Windows-1252 handling.
            using (var reader = new StreamReader(file))
            {
                return (PackageXmlV1) serializer.Deserialize(reader);
            }
        }
    }
}
