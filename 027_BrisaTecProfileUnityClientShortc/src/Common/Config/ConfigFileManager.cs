/*
 * Reads, writes and applies an XML settings file whose default location is a fixed file name
 * beside the running assembly. Load deserializes the file into ConfigFile and returns null when
 * the file is absent; Save and Delete act on the same resolved path. Update joins the steps: it
 * loads the file and, when it exists, Map copies each non-blank setting by name onto any object
 * through reflection. Each method that takes an optional path falls back to GetFile's default when
 * that path is null or empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Config
{
    public class ConfigFileManager : IConfigFileManager
    {
        private const string FileName = "BrisaTec.ProfileUnity.Client.Common.config";

        private readonly ILogManager _logManager;

        /// <summary>
        /// The log manager is optional; with null, Map runs without its debug messages.
        /// </summary>
        public ConfigFileManager(ILogManager logManager = null)
        {
            _logManager = logManager;
        }

        public void Update(object toObject, string file = null)
        {
            var fromConfig = Load(file);
            // When the file is missing, the target keeps all of its current values.
            if (fromConfig == null)
                return;

            Map(fromConfig, toObject);
        }

        public string GetLogLevel()
        {
            // Load returns null when the file is missing, so this returns null. The same applies
            // to GetLogPath.
            var result = Load()?.LogLevel;
            return result;
        }

        public string GetLogPath()
        {
            var result = Load()?.LogPath;
            return result;
        }

        public ConfigFile Load(string file = null)
        {
            var fileName = GetFile(file);
            // Only absence is checked. XML that cannot be parsed makes XmlSerializer throw
            // InvalidOperationException.
            if (!File.Exists(fileName)) return null;

            var data = File.ReadAllText(fileName);
            return FromString(data);
        }

        public void Save(ConfigFile config, string file = null)
        {
            var data = ToString(config);
            File.WriteAllText(GetFile(file), data);
        }

        public void Delete(string file = null)
        {
            var fileName = GetFile(file);
            if (!File.Exists(fileName)) return;

            File.Delete(fileName);
        }

        public ConfigFile FromString(string data)
        {
            return Deserialize(data);
        }

        public string ToString(ConfigFile config)
        {
            var result = Serialize(config);
            return result;
        }

        public string Serialize(ConfigFile obj)
        {
            var xmlSerializer = new XmlSerializer(typeof(ConfigFile));

            var xmlNamespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding the
            // xsi and xsd namespace declarations to the root.
            xmlNamespaces.Add(string.Empty, string.Empty);

            // The writer reports UTF-8, so the XML declaration says utf-8 instead of
            // StringWriter's utf-16. This matches the UTF-8 that File.WriteAllText writes by
            // default in Save.
            using (var writer = new Utf8StringWriter())
            {
                xmlSerializer.Serialize(writer, obj, xmlNamespaces);
                return writer.ToString();
            }
        }

        public static ConfigFile Deserialize(string data)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                var xmlSerializer = new XmlSerializer(typeof(ConfigFile));
                return (ConfigFile) xmlSerializer.Deserialize(stream);
            }
        }

        public void Map(ConfigFile fromConfig, object toObject)
        {
            _logManager?.WriteDebug($"{typeof(ConfigFileManager).Name}.Map begin");

            var typeOfFromConfig = fromConfig.GetType();
            var typeOfObject = toObject.GetType();

            var fromConfigProperties = typeOfFromConfig.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var toObjectProperties = typeOfObject.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var fromConfigPropertyInfo in fromConfigProperties)
            {
                // Only string properties of ConfigFile are copied; all seven are strings, and a
                // non-string property added later would be skipped.
                if (fromConfigPropertyInfo.PropertyType != typeof(string))
                    continue;

                var fromConfigPropertyValue = fromConfigPropertyInfo.GetValue(fromConfig);
                if (fromConfigPropertyValue == null)
                    continue;

                var fromConfigPropertyStringValue = Convert.ToString(fromConfigPropertyValue);
                // Null, empty and whitespace values are skipped, so a blank element in the file
                // never clears a value already set on the target.
                if (string.IsNullOrWhiteSpace(fromConfigPropertyStringValue))
                    continue;

                // Names match ignoring case, so LogLevel fills a property named Loglevel. With no
                // match the setting is dropped.
                var toPropertyInfo = toObjectProperties.FirstOrDefault(x => x.Name.Equals(fromConfigPropertyInfo.Name, StringComparison.OrdinalIgnoreCase));
                if (toPropertyInfo == null)
                    continue;

                var toPropertyValue = toPropertyInfo.GetValue(toObject);

                _logManager?.WriteDebug($"{typeof(ConfigFileManager).Name}.Map old {toPropertyValue} new {fromConfigPropertyStringValue}");

                // The matched property must have a setter that accepts a string, or SetValue
                // throws.
                toPropertyInfo.SetValue(toObject, fromConfigPropertyStringValue);
            }

            _logManager?.WriteDebug($"{typeof(ConfigFileManager).Name}.Map end");
        }

        private string GetFile(string file = null)
        {
            var result = file;
            if (string.IsNullOrEmpty(result))
            {
                // Location is empty for an assembly loaded from bytes, so the entry assembly's
                // location is the fallback.
                var location = Assembly.GetExecutingAssembly()?.Location;
                if (string.IsNullOrEmpty(location))
                {
                    location = Assembly.GetEntryAssembly()?.Location;
                }
                result = Path.Combine(Path.GetDirectoryName(location), FileName);
            }

            return result;
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
