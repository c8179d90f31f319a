/*
 * Reads and writes package description files. Writing always produces version 2, and reading
 * accepts version 1 or 2. Deserialize first parses the file to get the root's Version attribute,
 * then parses it again with the matching serializer and maps the result through PackageMapper:
 * version 1 goes V1 to V2 to PackageXml, and version 2 goes V2 to PackageXml. Any other value,
 * including a missing attribute, throws ArgumentException.
 */
using System;
using System.IO;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    public class PackageXmlSerializer
    {
        public static string PackageXmlExtension()
        {
            return ".package.xml";
        }

        public static void Serialize(PackageXml obj, string file)
        {
            var xmlVersion2 = PackageMapper.Map(obj);
            PackageXmlV2Serializer.Serialize(xmlVersion2, file);
        }

        public static PackageXml Deserialize(string file)
        {
            var versionNumber = GetVersionNumber(file);
            if (versionNumber == "2")
            {
                var v2 = PackageXmlV2Serializer.Deserialize(file);
                return PackageMapper.Map(v2);
            }

            if (versionNumber == "1")
            {
                var v1 = PackageXmlV1Serializer.Deserialize(file);
                var v2 = PackageMapper.Map(v1);
                return PackageMapper.Map(v2);
            }

            throw new ArgumentException("unexpected xml file format version = " + versionNumber);
        }

        /// <summary>
        /// Passing true lets StreamReader honour a byte order mark. A missing Version attribute
        /// casts to null, which Deserialize then rejects.
        /// </summary>
        private static string GetVersionNumber(string file)
        {
            using (var reader = new StreamReader(file, true))
            {
                var xDoc = XDocument.Load(reader);
                if (xDoc.Root == null)
                    return null;

                var version = (string) xDoc.Root.Attribute("Version");
                return version;
            }
        }
    }
}
