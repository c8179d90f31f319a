/*
 * Reads and writes package files through one current type, PackageXml, whatever version the file
 * on disk has. Saving always goes through the version 2 serializer. Loading first reads the root
 * Version attribute, then picks the matching serializer and maps the result forward to PackageXml.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    public class PackageXml : PackageXmlV2
    {
    }

    public class PackageXmlSerializer
    {
        public static string PackageXmlExtension()
        {
            return ".package.xml";
        }

        /// <summary>
        /// Version 1 is never written here, so saving a package loaded from a version 1 file
        /// upgrades it to version 2.
        /// </summary>
        public static void Serialize(PackageXml obj, string file)
        {
            var packageV2 = PackageMapper.Map(obj);
            PackageXmlV2Serializer.Serialize(packageV2, file);
        }

        public static PackageXml Deserialize(string file)
        {
            // The file is opened twice, once here for the version and again by the chosen
            // serializer.
            var version = GetVersionNumber(file);
            
            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (version == "2")
            {
                var v2 = PackageXmlV2Serializer.Deserialize(file);
                var result = PackageMapper.Map(v2);
                return result;
            }

            // There is no direct V1-to-PackageXml mapping, so V1 goes through V2 first.
            if (version == "1")
            {
                var v1 = PackageXmlV1Serializer.Deserialize(file);
                var v2 = PackageMapper.Map(v1);
                var result = PackageMapper.Map(v2);
                return result;
            }

            // A missing Version attribute yields null, which gives a message ending in "version =
            // ".
            throw new ArgumentException("unexpected xml file format version = " + version);
        }

        private static string GetVersionNumber(string file)
        {
            // Passing true turns on byte order mark detection, so a file with a UTF-8 or UTF-16
            // BOM is decoded accordingly.
            using (var sr = new StreamReader(file, true))
            {
                var xmlDoc = XDocument.Load(sr);
                return (string) xmlDoc.Root?.Attribute("Version");
            }
        }
    }
}
