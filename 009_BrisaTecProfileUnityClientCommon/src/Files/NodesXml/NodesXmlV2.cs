/*
 * Defines the version 2.0 settings model, which moves disk settings into a list of groups, each
 * with user or group assignments, plus its XML reader and writer. The Utf8StringWriter here is
 * internal so the version 3.0 writer can reuse it. ProfileDiskConfigGroup and Assignment are
 * shared by versions 2.0 and 3.0.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    /// <summary>
    /// Same root name as the other versions, so the version attribute is the only difference.
    /// </summary>
    [XmlRoot(ElementName = "ProfileDiskConfig")]
    public class NodesXmlV2
    {
        public NodesXmlV2()
        {
            Version = "2.0";
            Groups = new List<ProfileDiskConfigGroup>();
        }

        [XmlAttribute(AttributeName = "version")]
        [DefaultValue(null)]
        public string Version { get; set; }

        public string MqConnectionString { get; set; }
        public string DiskMode { get; set; }
        /// <summary>
        /// Groups are written inside a ProfileDiskConfigGroups element, one ProfileDiskConfigGroup
        /// child per entry.
        /// </summary>
        [XmlArray("ProfileDiskConfigGroups")]
        [XmlArrayItem("ProfileDiskConfigGroup")]
        public List<ProfileDiskConfigGroup> Groups { get; set; }
    }


    /// <summary>
    /// One profile disk definition. The size is kept as text, as the XML gives it.
    /// </summary>
    public class ProfileDiskConfigGroup
    {
        /// <summary>
        /// Assignments starts empty, so logging code can iterate it without a null check.
        /// </summary>
        public ProfileDiskConfigGroup()
        {
            Assignments = new List<Assignment>();
        }

        public string VirtualDiskPath { get; set; }
        public string VirtualDiskSizeInGb { get; set; }
        public string VirtualDiskCompression { get; set; }
        public string VirtualDiskFormat { get; set; }
        public string MultiSession { get; set; }

        [XmlArray("Assignments")]
        [XmlArrayItem("Assignment")]
        public List<Assignment> Assignments { get; set; }
    }

    /// <summary>
    /// Maps the name, sid and kind XML attributes. An attribute left null is not written.
    /// </summary>
    public class Assignment
    {
        [XmlAttribute(AttributeName = "name")]
        [DefaultValue(null)]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "sid")]
        [DefaultValue(null)]
        public string Sid { get; set; }

        [XmlAttribute(AttributeName = "kind")]
        [DefaultValue(null)]
        public string Kind { get; set; }
    }

    public class NodesXmlV2Serializer : INodesXmlV2Serializer
    {
        private readonly ICloudFileSystemReadOnly _fileSystem;

        public NodesXmlV2Serializer(ICloudFileSystemReadOnly fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Writes UTF-8 text with no namespace declarations, like the version 1.0 writer.
        /// </summary>
        public void Serialize(NodesXmlV2 obj, string file)
        {
            var serializer = new XmlSerializer(typeof(NodesXmlV2));
            var nameSpace = new XmlSerializerNamespaces();
            nameSpace.Add(string.Empty, string.Empty);
            using (var stringWriter = new Utf8StringWriter())
            {
                serializer.Serialize(stringWriter, obj, nameSpace);
                var text = stringWriter.ToString();
                _fileSystem.File.WriteAllText(file, text, Encoding.UTF8);
            }
        }

        public NodesXmlV2 Deserialize(string file)
        {
            var serializer = new XmlSerializer(typeof(NodesXmlV2));
            using (var stringReader = new StreamReader(_fileSystem.File.OpenReadFileStream(file)))
            {
                return (NodesXmlV2)serializer.Deserialize(stringReader);
            }
        }

        //http://stackoverflow.com/questions/957783/xml-serializer-removing-encoding-tag
        internal sealed class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// Makes the XML header declare utf-8. Because the class is internal,
            /// NodesXmlV3Serializer can reuse it.
            /// </summary>
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
