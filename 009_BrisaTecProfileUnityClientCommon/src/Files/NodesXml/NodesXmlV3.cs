/*
 * Defines the version 3.0 settings model, which NodesXmlSerializer returns for every input
 * version, and its XML reader and writer. It adds license server and flex disk connection strings,
 * a license mode and a file-wide MultiSession flag kept as text. Serialization reuses the UTF-8
 * writer from the version 2.0 serializer.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    [XmlRoot(ElementName = "ProfileDiskConfig")]
    public class NodesXmlV3
    {
        /// <summary>
        /// Version defaults to "3.0", so a new object written by Serialize carries the version that
        /// Deserialize dispatches on.
        /// </summary>
        public NodesXmlV3()
        {
            Version = "3.0";
            Groups = new List<ProfileDiskConfigGroup>();
        }

        [XmlAttribute(AttributeName = "version")]
        [DefaultValue(null)]
        public string Version { get; set; }

        public string MqConnectionString { get; set; }
        public string LicenseServerConnectionString { get; set; }
        public string FlexDiskConnectionString { get; set; }
        public string LicenseMode { get; set; }
        /// <summary>
        /// Kept as text. ClientSettingsManager treats only the exact value "True" as true.
        /// </summary>
        public string MultiSession { get; set; }
        public string DiskMode { get; set; }

        [XmlArray("ProfileDiskConfigGroups")]
        [XmlArrayItem("ProfileDiskConfigGroup")]
        public List<ProfileDiskConfigGroup> Groups { get; set; }
    }

    public class NodesXmlV3Serializer : INodesXmlV3Serializer
    {
        private readonly ICloudFileSystemReadOnly _fileSystem;

        public NodesXmlV3Serializer(ICloudFileSystemReadOnly fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Uses the UTF-8 StringWriter from NodesXmlV2Serializer so the header declares utf-8, and
        /// removes namespace declarations as the other writers do.
        /// </summary>
        public void Serialize(NodesXmlV3 obj, string file)
        {
            var serializer = new XmlSerializer(typeof(NodesXmlV3));
            var nameSpace = new XmlSerializerNamespaces();
            nameSpace.Add(string.Empty, string.Empty);
            using (var stringWriter = new NodesXmlV2Serializer.Utf8StringWriter())
            {
                serializer.Serialize(stringWriter, obj, nameSpace);
                var text = stringWriter.ToString();
                _fileSystem.File.WriteAllText(file, text, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Does not check the version attribute. NodesXmlSerializer calls this only for "3.0"
        /// files.
        /// </summary>
        public NodesXmlV3 Deserialize(string file)
        {
            var serializer = new XmlSerializer(typeof(NodesXmlV3));
            using (var stringReader = new StreamReader(_fileSystem.File.OpenReadFileStream(file)))
            {
                return (NodesXmlV3)serializer.Deserialize(stringReader);
            }
        }
    }
}
