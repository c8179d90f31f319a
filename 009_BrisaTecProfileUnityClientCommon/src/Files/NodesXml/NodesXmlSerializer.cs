/*
 * Hides the three XML formats of the settings file behind one NodesXmlV3 model. Deserialize reads
 * the root version attribute, calls the matching per-version serializer, and converts upward step
 * by step, so version 1.0 goes to 2.0 and then to 3.0. Serialize always writes version 3.0. Path
 * helpers combine the two fixed file names with a directory chosen from registry configuration,
 * the caller's argument or the failover INI path.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    //uts multiple formats of the xml due to versioning and then abstracts this out behind calls to get and save a nodesxml object so that classes that use
    //node xml can remain version independent.
    public class NodesXmlSerializer : INodesXmlSerializer
    {
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ILogManager _logManager;
        private readonly INodesXmlV1Serializer _nodesXmlV1Serializer;
        private readonly INodesXmlV2Serializer _nodesXmlV2Serializer;
        private readonly INodesXmlV3Serializer _nodesXmlV3Serializer;
        private readonly IRegistryConfigurationManager _registryConfigurationManager;

        public NodesXmlSerializer(ILogManager logManager, IRegistryConfigurationManager registryConfigurationManager,
            ICloudFileSystemReadOnly fileSystem, INodesXmlV1Serializer nodesXmlV1Serializer,
            INodesXmlV2Serializer nodesXmlV2Serializer, INodesXmlV3Serializer nodesXmlV3Serializer)
        {
            _logManager = logManager;
            _registryConfigurationManager = registryConfigurationManager;
            _fileSystem = fileSystem;
            _nodesXmlV1Serializer = nodesXmlV1Serializer;
            _nodesXmlV2Serializer = nodesXmlV2Serializer;
            _nodesXmlV3Serializer = nodesXmlV3Serializer;
        }

        /// <summary>
        /// The older file name. ClientSettingsManager ranks it last.
        /// </summary>
        public string NodesXmlFileName()
        {
            return "nodes.xml";
        }

        /// <summary>
        /// This name is shared by the primary file and the local cache copy.
        /// </summary>
        public string NodesXmlFileName2()
        {
            return "ClientSettings.xml";
        }

        public bool Exists(string file)
        {
            return _fileSystem.File.Exists(file);
        }

        /// <summary>
        /// NodesXmlPath throws when no directory can be found, so this call can throw too.
        /// </summary>
        public string NodeXmlFileNameAndPath(string configSourcePathCalculated = null)
        {
            var nodesXmlPath = NodesXmlPath(configSourcePathCalculated);
            var result = _fileSystem.Path.Combine(nodesXmlPath, NodesXmlFileName());
            return result;
        }

        public string NodeXmlFileNameAndPath2(string configSourcePathCalculated = null)
        {
            var nodesXmlPath = NodesXmlPath(configSourcePathCalculated);
            var result = _fileSystem.Path.Combine(nodesXmlPath, NodesXmlFileName2());
            return result;
        }

        /// <summary>
        /// Always writes the version 3.0 format, whatever format the file was read from.
        /// </summary>
        public void Serialize(NodesXmlV3 obj, string file)
        {
            _nodesXmlV3Serializer.Serialize(obj, file);
        }

        /// <summary>
        /// Dispatches on the version text. For example, "2.0" is read as NodesXmlV2 and converted
        /// once, while "1.0" is converted twice. A root without a version attribute gives null and
        /// raises ArgumentException. A file that cannot be loaded as XML reports "1.0" and goes
        /// down the V1 path.
        /// </summary>
        public NodesXmlV3 Deserialize(string file)
        {
            var version = GetVersionNumber(file);

            NodesXmlV3 returnValue;
            if (version == "3.0")
            {
                returnValue = _nodesXmlV3Serializer.Deserialize(file);
            }
            else if (version == "2.0")
            {
                returnValue = Convert(_nodesXmlV2Serializer.Deserialize(file));
            }
            else if (version == "1.0")
            {
                returnValue = Convert(Convert(_nodesXmlV1Serializer.Deserialize(file)));
            }
            else
            {
                throw new ArgumentException("unexpected nodes xml file format version = " + version);
            }

            return returnValue;
        }




        /// <summary>
        /// Precedence is a non-empty HKLM registry path, then the caller's argument, then the
        /// failover INI path from the registry; otherwise it throws. The registry configuration is
        /// read again on every call.
        /// </summary>
        private string NodesXmlPath(string configSourcePathCalculated = null)
        {
            //check to see if installer has udpated the registry with where this process should look for the client settings xml
            //this also gets the current VMs computer INI path in the registry
            var registryConfiguration = _registryConfigurationManager.GetRegistryConfiguration(null);
            var regINIPath = registryConfiguration.GetFailoverUserIniPath();
            string result;
            if (!string.IsNullOrEmpty(registryConfiguration.HklmProfileDiskConfigNodesXmlPath))
            {
                _logManager?.WriteDebug("ClientSettingsXmlPath found reg ProfileDiskConfigNodesXmlPath = " + registryConfiguration.HklmProfileDiskConfigNodesXmlPath);
                result = registryConfiguration.HklmProfileDiskConfigNodesXmlPath.ToString();
            }
            else if (configSourcePathCalculated != null)
            {
                _logManager?.WriteDebug("ClientSettingsXmlPath did not find reg client settings xml path, using " + configSourcePathCalculated);
                result = configSourcePathCalculated;
            }
            else if (regINIPath != null)
            {
                _logManager?.WriteDebug("ClientSettingsXmlPath found reg INIPath = " + regINIPath);
                result = regINIPath.ToString();
            }
            else
            {
                throw new Exception("ClientSettingsXmlPath could not find client settings xml path");
            }
            return result;
        }

        /// <summary>
        /// The stream is disposed after loading. The explicit cast of a missing attribute to string
        /// yields null. Any exception while opening or parsing makes the method return "1.0", which
        /// treats the file as the oldest format.
        /// </summary>
        private string GetVersionNumber(string file)
        {
            try
            {
                using (var fileStream = _fileSystem.File.OpenReadFileStream(file))
                {
                    var stuff = XDocument.Load(fileStream);
                    if (stuff.Root == null)
                    {
                        return null;
                    }

                    return (string)stuff.Root.Attribute("version");
                }
            }
            catch
            {
                return "1.0";
            }
        }

        /// <summary>
        /// A V1 file describes at most one disk, so one group is created only if any of the four
        /// disk fields is non-empty. For example, a V1 file with only VirtualDiskPath set gives one
        /// group whose other disk fields are null. A V1 file with none of them set gives an empty
        /// list.
        /// </summary>
        private static NodesXmlV2 Convert(NodesXmlV1 nodesXmlV1)
        {
            var groups = new System.Collections.Generic.List<ProfileDiskConfigGroup>();
            if (!string.IsNullOrEmpty(nodesXmlV1.VirtualDiskPath) ||
                !string.IsNullOrEmpty(nodesXmlV1.VirtualDiskSizeInGb) ||
                !string.IsNullOrEmpty(nodesXmlV1.VirtualDiskCompression) ||
                !string.IsNullOrEmpty(nodesXmlV1.VirtualDiskFormat))
            {
                groups.Add(new ProfileDiskConfigGroup
                {
                    VirtualDiskPath = nodesXmlV1.VirtualDiskPath,
                    VirtualDiskSizeInGb = nodesXmlV1.VirtualDiskSizeInGb,
                    VirtualDiskCompression = nodesXmlV1.VirtualDiskCompression,
                    VirtualDiskFormat = nodesXmlV1.VirtualDiskFormat
                });
            }

            return new NodesXmlV2
            {
                MqConnectionString = nodesXmlV1.MqConnectionString,
                DiskMode = nodesXmlV1.DiskMode,
                Groups = groups
            };
        }

        /// <summary>
        /// Fields that V2 lacks get fixed values: LicenseMode "Unknown" and MultiSession "False".
        /// The license server and flex disk connection strings stay null. The groups list is new,
        /// but the group objects in it are the same ones as in the V2 object.
        /// </summary>
        private static NodesXmlV3 Convert(NodesXmlV2 nodesXmlV2)
        {
            var obj = new NodesXmlV3
            {
                MqConnectionString = nodesXmlV2.MqConnectionString,
                DiskMode = nodesXmlV2.DiskMode,
                Groups = new System.Collections.Generic.List<ProfileDiskConfigGroup>(),
                LicenseMode = "Unknown",
                MultiSession = "False"
            };
            obj.Groups.AddRange(nodesXmlV2.Groups);
            return obj;
        }

        //http://stackoverflow.com/questions/957783/xml-serializer-removing-encoding-tag
        private sealed class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// Reports UTF-8, so an XmlSerializer writing to this writer declares utf-8 in the XML
            /// header instead of the StringWriter default, utf-16.
            /// </summary>
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
