/*
 * Reads and writes a small XML settings file and copies its values onto other objects by matching
 * public property names. Load resolves the path through GetFile, returns null when the file is
 * missing, and otherwise deserializes the text with XmlSerializer. Save serializes the object and
 * overwrites the file. Update chains Load and Map, so a missing file leaves the target untouched,
 * while a malformed file throws. GetLogLevel and GetLogPath reread the file on every call, because
 * nothing is cached.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Config
{
    public class ConfigFileManager : IConfigFileManager
    {
        /// <summary>
        /// This is the default file name, placed in the assembly's directory by GetFile whenever no
        /// explicit path is passed.
        /// </summary>
        private const string FileName = "BrisaTec.ProfileUnity.Client.Common.config";
        
        private readonly ILogManager _logManager;

        /// <summary>
        /// The logger is optional; every use goes through ?., so passing null only silences the
        /// debug output.
        /// </summary>
        public ConfigFileManager(ILogManager logManager = null)
        {
            _logManager = logManager;
        }

        public void Update(object toObject, string file = null)
        
        {
            // Only a missing file returns quietly here; a deserialization error from Load
            // propagates to the caller of Update.
            ConfigFile fromConfig = Load(file);

            if (fromConfig == null)
            {
                return;
            }
            
            Map(fromConfig, toObject);
        }

        public string GetLogLevel()
        {
            return Load()?.LogLevel;
        }

        public string GetLogPath()
        {
            return Load()?.LogPath;
        }

        public ConfigFile Load(string file = null)
        {
            string newFile = GetFile(file);

            // A missing file yields null rather than an exception, which is why GetLogLevel and
            // GetLogPath use ?.
            if (!File.Exists(newFile))
            {
                return null;
            }

            string data = File.ReadAllText(newFile);
            return FromString(data);
        }

        public void Save(ConfigFile config, string file = null)
        {
            string str = ToString(config);
            // WriteAllText creates or replaces the file and writes UTF-8, which matches the
            // encoding named in the XML declaration.
            File.WriteAllText(GetFile(file), str);
        }
        
        public void Delete(string file = null)
        {
            string newFile = GetFile(file);
            if (!File.Exists(newFile))
            {
                return;
            }
            // Deleting an absent file is a no-op.
            File.Delete(newFile);
        }

        public ConfigFile FromString(string data)
        {
            return Deserialize(data);
        }

        public string ToString(ConfigFile config)
        {
            return Serialize(config); 
        }

        public string Serialize(ConfigFile obj)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd namespace declarations, so the root element is written bare.
            ns.Add(string.Empty, string.Empty);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConfigFile));
            // A plain StringWriter would make the declaration say utf-16; this subclass makes it
            // say utf-8, matching how Save writes the file.
            using (Utf8StringWriter sw = new Utf8StringWriter())
            {
                xmlSerializer.Serialize(sw, obj, ns);
                return sw.ToString();
            }
        }

        public static ConfigFile Deserialize(string data)
        {
            // The text is re-encoded as UTF-8 bytes for the reader. With DTD processing prohibited
            // and no resolver, a file containing a DOCTYPE makes deserialization throw instead of
            // being parsed.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConfigFile));
                object deserialize = xmlSerializer.Deserialize(reader);
                return (ConfigFile) deserialize;
            }
        }

        /// <summary>
        /// For each non-blank string property of fromConfig, this finds the target property with
        /// the same name, ignoring case, and assigns the string. For example, LogLevel "DEBUG" is
        /// written to a target property named loglevel. SetValue always receives a string, so a
        /// target property of another type, or one without a setter, makes it throw.
        /// </summary>
        public void Map(ConfigFile fromConfig, object toObject)
        {
            _logManager?.WriteDebug("ConfigFileManager.Map begin");
            
            PropertyInfo[] fromConfigPropertyInfos =
                fromConfig.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            PropertyInfo[] toObjectPropertyInfos =
                toObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo fromConfigPropertyInfo in fromConfigPropertyInfos)
            {
                // Non-string properties are skipped; every ConfigFile property is currently a
                // string.
                if (fromConfigPropertyInfo.PropertyType != typeof(string))
                {
                    continue;
                }
                
                object fromConfigPropertyValueObject = fromConfigPropertyInfo.GetValue(fromConfig);

                if (fromConfigPropertyValueObject == null)
                {
                    continue;
                }

                string fromConfigPropertyValue = Convert.ToString(fromConfigPropertyValueObject);

                // Blank and whitespace values are skipped, so an empty element in the file never
                // clears a value already set on the target.
                if (string.IsNullOrWhiteSpace(fromConfigPropertyValue))
                {
                    continue;
                }
                
                // If the target has names differing only by case, the first one returned by
                // reflection receives the value.
                PropertyInfo toObjectProperty =
                    toObjectPropertyInfos.FirstOrDefault(x => x.Name.Equals(fromConfigPropertyInfo.Name,
                        StringComparison.OrdinalIgnoreCase));

                if (toObjectProperty == null)
                {
                    continue;
                }

                object toObjectPropertyValueObject = toObjectProperty.GetValue(toObject);
                
                // Special case log path, don't overwrite an already specified log path.
                if (toObjectProperty.Name == "LogPath")
                {
                    // This name check is case-sensitive, unlike the lookup above, so only a
                    // property spelled exactly LogPath keeps a non-empty existing value.
                    if (toObjectPropertyValueObject != null &&
                        !string.IsNullOrEmpty(toObjectPropertyValueObject.ToString()))
                    {
                        continue;
                    }
                }
                
                _logManager?.WriteDebug($"ConfigFileManager.Map old {toObjectPropertyValueObject} new {fromConfigPropertyValue}");
                toObjectProperty.SetValue(toObject, fromConfigPropertyValue);
            }
            
            _logManager?.WriteDebug("ConfigFileManager.Map end");
        }
        
        /// <summary>
        /// An explicit path is returned unchanged. A null or empty path becomes the default file
        /// name in the directory of the executing assembly, or of the entry assembly if the first
        /// Location is empty.
        /// </summary>
        private string GetFile(string file = null)
        {
            string newFile = file;
            // Figure out path to config file.
            if (string.IsNullOrEmpty(newFile))
            {
                string dirSrc = Assembly.GetExecutingAssembly()?.Location;
                
                if (string.IsNullOrEmpty(dirSrc))
                {
                    // Location is an empty string for an assembly loaded from bytes, which is the
                    // case this fallback covers.
                    dirSrc = Assembly.GetEntryAssembly()?.Location;
                }
                
                newFile = Path.Combine(Path.GetDirectoryName(dirSrc), ConfigFileManager.FileName);
            }
            return newFile;
        }
        
        /// <summary>
        /// A StringWriter whose Encoding reports UTF-8; XmlSerializer uses that value in the
        /// declaration it writes.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
