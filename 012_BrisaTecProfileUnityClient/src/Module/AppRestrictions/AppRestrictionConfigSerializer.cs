/*
 * Writes and reads the app-restriction configuration document as XML. Serialize turns the object
 * graph into a UTF-8 file, and Deserialize reads such a file back into AppRestrictionConfigXml.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Module.AppRestrictions
{
    internal static class AppRestrictionConfigSerializer
    {
        public static void Serialize(AppRestrictionConfigXml appRestrictionConfigXml, string file)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppRestrictionConfigXml));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Adding an empty prefix mapped to an empty namespace keeps the xmlns:xsi and
            // xmlns:xsd declarations off the root element.
            namespaces.Add(string.Empty, string.Empty);
            // A plain StringWriter reports UTF-16, so the XML declaration would say
            // encoding="utf-16" while the file is written as UTF-8.
            using (var sww = new Utf8StringWriter())
            {
                xmlSerializer.Serialize(sww, appRestrictionConfigXml, namespaces);
                var value = sww.ToString();
                File.WriteAllText(file, value, Encoding.UTF8);
            }
        }

        public static AppRestrictionConfigXml Deserialize(string file)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppRestrictionConfigXml));
            // StreamReader detects a byte-order mark and otherwise reads UTF-8, which matches what
            // Serialize writes.
            using (StreamReader sr = new StreamReader(@file))
            {
                return (AppRestrictionConfigXml)xmlSerializer.Deserialize(sr);
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
