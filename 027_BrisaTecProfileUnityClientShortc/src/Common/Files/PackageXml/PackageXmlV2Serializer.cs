/*
 * Writes version 2 package files as UTF-8 with a byte order mark and no xsi or xsd namespace
 * declarations, and reads them back. Deserialize picks the text decoding from the file's first
 * line before XmlSerializer parses the content.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    internal class PackageXmlV2Serializer
    {
        public static void Serialize(PackageXmlV2 obj, string file)
        {
            var xmlSerializer = new XmlSerializer(typeof(PackageXmlV2));

            var xmlNamespaces = new XmlSerializerNamespaces();
            xmlNamespaces.Add(string.Empty, string.Empty);

            using (var writer = new Utf8StringWriter())
            {
                xmlSerializer.Serialize(writer, obj, xmlNamespaces);
                var x = writer.ToString();
                File.WriteAllText(file, x, Encoding.UTF8);
            }
        }

        public static PackageXmlV2 Deserialize(string file)
        {
            var xmlSerializer = new XmlSerializer(typeof(PackageXmlV2));

            PackageXmlV2 o;
            // The first line must contain this exact, case-sensitive text to be decoded as code
            // page 1252; any other spelling, such as lowercase windows-1252, is read as UTF-8. An
            // empty file makes First throw InvalidOperationException.
            if (File.ReadLines(file).First().Contains("encoding=\"Windows-1252\"?>"))
            {
                // windows 1252 character set for locales that include '...'
                using (var reader = new StreamReader(file, Encoding.GetEncoding(1252)))
                {
                    o = (PackageXmlV2) xmlSerializer.Deserialize(reader);
                }
            }
            else
            {
                using (var reader = new StreamReader(file))
                {
                    o = (PackageXmlV2) xmlSerializer.Deserialize(reader);
                }
            }

            return o;
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
