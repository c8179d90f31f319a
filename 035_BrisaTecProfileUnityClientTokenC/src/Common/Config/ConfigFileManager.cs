/*
 * Reads, writes and deletes an XML settings file and copies its values onto arbitrary objects. By
 * default the file has a fixed name and sits in the folder of the executing assembly. Update
 * chains Load, which returns null for a missing file, into Map, which copies each non-blank string
 * setting to the target's public property of the same name, compared case-insensitively. Serialize
 * and Deserialize convert between ConfigFile and XML text with no namespace declarations and a
 * UTF-8 declaration. The optional log manager only receives Debug traces from Map.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Common.Config
{
    using BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Serialization;
    using BrisaTec.ProfileUnity.Client.TokenCache.Framework.Logging;

    public class ConfigFileManager : IConfigFileManager
    {
        private const string FileName = "BrisaTec.ProfileUnity.Client.Common.config";
        private readonly ILogManager _logManager;

        public ConfigFileManager(ILogManager logManager = null)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// A missing file leaves toObject untouched. Malformed XML makes the serializer throw, and
        /// the exception propagates to the caller.
        /// </summary>
        public void Update(object toObject, string file = null)
        {
            var settings = Load(file);

            if (settings == null)
            {
                return;
            }

            Map(settings, toObject);
        }

        public string GetLogLevel()
        {
            // Load returns null when the file is missing, so these getters return null in that
            // case.
            return Load()?.LogLevel;
        }

        public string GetLogPath()
        {
            return Load()?.LogPath;
        }

        /// <summary>
        /// Reads the whole file as text. A null or empty file argument resolves to the default path
        /// beside the assembly.
        /// </summary>
        public ConfigFile Load(string file = null)
        {
            var fileName = GetFile(file);

            if (!File.Exists(fileName))
            {
                return null;
            }

            var content = File.ReadAllText(fileName);

            return FromString(content);
        }

        /// <summary>
        /// Overwrites any existing file. The default path is used when file is null or empty.
        /// </summary>
        public void Save(ConfigFile config, string file = null)
        {
            var content = ToString(config);
            File.WriteAllText(GetFile(file), content);
        }



        public void Delete(string file = null)
        {
            var filePath = GetFile(file);

            if (!File.Exists(filePath))
            {
                return;
            }

            File.Delete(filePath);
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
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConfigFile));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace stops the serializer from adding the
            // xsi and xsd declarations to the root element.
            ns.Add("", "");
            // StringWriter reports UTF-16 by default, which would put encoding="utf-16" in the XML
            // declaration. This writer reports UTF-8 instead, matching the bytes File.WriteAllText
            // writes.
            using (Utf8StringWriter textWriter = new Utf8StringWriter())
            {
                xmlSerializer.Serialize(textWriter, obj, ns);
                return textWriter.ToString();
            }
        }

        public static ConfigFile Deserialize(string data)
        {
            // The text is re-encoded as UTF-8 bytes for the serializer. A null data argument
            // throws from GetBytes.
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConfigFile));
                return (ConfigFile) xmlSerializer.Deserialize(memoryStream);
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }

        /// <summary>
        /// Only string-typed source properties are considered, and null or whitespace values are
        /// skipped so they never overwrite the target's current value. For example, LogLevel
        /// "debug" on the config sets a target property named "loglevel" to "debug". A source
        /// property with no same-named target is ignored. A matching target property must accept a
        /// string and have a setter, or SetValue throws.
        /// </summary>
        public void Map(ConfigFile fromConfig, object toObject)
        {
            _logManager?.WriteDebug($"ConfigFileManager.Map begin");

            var fromProperties = fromConfig.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public);

            var toProperties = toObject.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var fromConfigPropertyInfo in fromProperties)
            {
                if (fromConfigPropertyInfo.PropertyType != typeof(string)) continue;

                object fromValue = fromConfigPropertyInfo.GetValue(fromConfig);
                if (fromValue == null) continue;

                var fromString = Convert.ToString(fromValue);
                if (string.IsNullOrWhiteSpace(fromString)) continue;

                // If the target has several properties whose names differ only by case, the first
                // one returned by reflection wins.
                var toObjectPropertyInfo = toProperties.FirstOrDefault(x =>
                    x.Name.Equals(fromConfigPropertyInfo.Name, StringComparison.OrdinalIgnoreCase));

                if (toObjectPropertyInfo == null)
                {
                    continue;
                }

                var existingValue = toObjectPropertyInfo.GetValue(toObject);
                _logManager?.WriteDebug(
                    $"ConfigFileManager.Map old {existingValue} new {fromString}");
                toObjectPropertyInfo.SetValue(toObject, fromString);
            }

            _logManager?.WriteDebug($"ConfigFileManager.Map end");
        }

        private string GetFile(string file = null)
        {
            string fileName = file;

            if (System.String.IsNullOrEmpty(fileName))
            {
                // Assembly.Location is empty for an assembly loaded from bytes, so the entry
                // assembly's location is tried next.
                string dllLocation = System.Reflection.Assembly.GetExecutingAssembly()?.Location;
                if (System.String.IsNullOrEmpty(dllLocation))
                {
                    dllLocation = System.Reflection.Assembly.GetEntryAssembly()?.Location;
                }

                fileName = Path.Combine(Path.GetDirectoryName(dllLocation), FileName);
            }

            return fileName;
        }
    }
}
