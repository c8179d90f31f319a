/*
 * Writes version 2 package files as UTF-8 without namespace declarations and reads them back. It
 * chooses the decoding by checking the XML declaration on the first line.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    // ReSharper disable once InconsistentNaming
    internal class PackageXmlV2Serializer
    {
        /// <summary>
        /// Overriding Encoding makes the XML declaration say utf-8 instead of StringWriter's
        /// utf-16.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            // Use UTF8 encoding
            public override Encoding Encoding => Encoding.UTF8;
        }

        public static void Serialize(PackageXmlV2 obj, string file)
        {
            var serializer = new XmlSerializer(typeof(PackageXmlV2));

            // Remove namespaces so we get basic node names, otherwise MSOffice chokes on files
            var ns = new XmlSerializerNamespaces();
            // Stops XmlSerializer from adding its default xsi and xsd namespace declarations.
            ns.Add("", "");

            using (var utf8Writer = new Utf8StringWriter())
            {
                serializer.Serialize(utf8Writer, obj, ns);
                var utf8String = utf8Writer.ToString();
                // Encoding.UTF8 writes a byte order mark before the text.
                File.WriteAllText(file, utf8String, Encoding.UTF8);
            }
        }

        public static PackageXmlV2 Deserialize(string file)
        {
            var serializer = new XmlSerializer(typeof(PackageXmlV2));
            PackageXmlV2 result;
            // Matched as exact text, so only a declaration with double quotes, this capitalisation
            // and no space before "?>" triggers Windows-1252 decoding.
            const string control = "encoding=\"Windows-1252\"?>";
            // Throws InvalidOperationException for an empty file, because First needs at least one
            // line.
            var firstLine = File.ReadLines(file).First();
            
            if (firstLine.Contains(control)) // Odd encoding
            {
                // Code page 1252 is Windows-1252, so bytes are decoded as the declaration states.
                using (var reader = new StreamReader(file, Encoding.GetEncoding(1252)))
                {
                    result = (PackageXmlV2) serializer.Deserialize(reader);
                }
            }
            else
            {
                // Uses UTF-8 unless a byte order mark indicates another encoding.
                using (var reader = new StreamReader(file))
                {
                    result = (PackageXmlV2) serializer.Deserialize(reader);
                }
            }
            return result;
        }
    }
}
