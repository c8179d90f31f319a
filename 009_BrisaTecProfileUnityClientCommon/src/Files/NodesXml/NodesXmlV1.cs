/*
 * Defines the version 1.0 settings model, which holds a single flat set of disk fields, and its
 * XmlSerializer-based reader and writer over the cloud file system. The writer produces UTF-8 text
 * without namespace declarations. NodesXmlSerializer converts what the reader returns into newer
 * models.
 */
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.Common.Credential;

namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    /// <summary>
    /// All three versions share this root element name, so only the version attribute tells them
    /// apart.
    /// </summary>
    [XmlRoot(ElementName = "ProfileDiskConfig")]
    public class NodesXmlV1
    {
        public NodesXmlV1()
        {
            Version = "1.0";
        }

        /// <summary>
        /// Because the default value is null, XmlSerializer writes the version attribute only when
        /// Version is not null.
        /// </summary>
        [XmlAttribute(AttributeName = "version")]
        [DefaultValue(null)]
        public string Version { get; set; }

        public string MqConnectionString { get; set; }
        public string DiskMode { get; set; }
        public string VirtualDiskPath { get; set; }
        public string VirtualDiskSizeInGb { get; set; }
        public string VirtualDiskCompression { get; set; }
        public string VirtualDiskFormat { get; set; }
    }
    
    public class NodesXmlV1Serializer : INodesXmlV1Serializer
    {
        private readonly ICloudFileSystemReadOnly _fileSystem;

        public NodesXmlV1Serializer(ICloudFileSystemReadOnly fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Adding an empty prefix and namespace stops the serializer from writing xsi and xsd
        /// declarations on the root.
        /// </summary>
        public void Serialize(NodesXmlV1 obj, string file)
        {
            var serializer = new XmlSerializer(typeof(NodesXmlV1));
            var nameSpace = new XmlSerializerNamespaces();
            nameSpace.Add(string.Empty, string.Empty);
            using (var stringWriter = new Utf8StringWriter())
            {
                serializer.Serialize(stringWriter, obj, nameSpace);
                var text = stringWriter.ToString();
                _fileSystem.File.WriteAllText(file, text, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Disposing the StreamReader also closes the stream opened from the file system.
        /// </summary>
        public NodesXmlV1 Deserialize(string file)
        {
            var serializer = new XmlSerializer(typeof(NodesXmlV1));
            using (var stringReader = new StreamReader(_fileSystem.File.OpenReadFileStream(file)))
            {
                return (NodesXmlV1)serializer.Deserialize(stringReader);
            }
        }

        //http://stackoverflow.com/questions/957783/xml-serializer-removing-encoding-tag
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
