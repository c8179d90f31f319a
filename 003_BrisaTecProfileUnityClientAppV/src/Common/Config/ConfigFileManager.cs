/*
 * Reads, writes and deletes an XML settings file, and copies its non-blank string values onto any
 * object by property name. Update is the main path: GetFile resolves the path, Load returns null
 * for a missing file, Deserialize turns the text into a ConfigFile, and Map copies each value
 * across with reflection. Save and Serialize go the other way and write UTF-8 XML without
 * namespace declarations. Nothing is cached, so each call reads the file again.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Logging;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.AppV.Common.Config
{
    public class ConfigFileManager : IConfigFileManager
    {
        /// <summary>
        /// Default file name, looked for next to the executing assembly when no path is given.
        /// </summary>
        private const string FileName = "BrisaTec.ProfileUnity.Client.Common.config";
        private readonly ILogManager _logManager;

        /// <summary>
        /// The log manager is optional; without it, Map runs with no debug output.
        /// </summary>
        public ConfigFileManager(ILogManager logManager = null)
        {
            _logManager = logManager;
        }

        public void Update(object toObject, string file = null)
        {
            var fromConfig = Load(file);
            // A missing file leaves toObject untouched and raises no error.
            if (fromConfig == null)
            {
                return;
            }

            Map(fromConfig, toObject);
        }

        public string GetLogLevel()
        {
            // Returns null when the default config file does not exist, because
            // Load returns null in that case.
            return Load()?.LogLevel;
        }
        /// <summary>
        /// Like GetLogLevel, this reads and parses the file again on every call.
        /// </summary>
        public string GetLogPath()
        {
            return Load()?.LogPath;
        }

        public ConfigFile Load(string file = null)
        {
            var filename = GetFile(file);

            if (!File.Exists(filename))
            {
                return null;
            }

            var contents = File.ReadAllText(filename);

            return FromString(contents);
        }

        public void Save(ConfigFile config, string file = null)
        {
            var contents = ToString(config);

            // Replaces any existing file in full rather than merging with it.
            File.WriteAllText(GetFile(file), contents);
        }

        public void Delete(string file = null)
        {
            var filename = GetFile(file);

            if (!File.Exists(filename))
            {
                return;
            }

            File.Delete(filename);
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
            var xs = new XmlSerializer(typeof(ConfigFile));
            var xnsEmpty = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the xmlns:xsi and xmlns:xsd
            // attributes off the root element.
            xnsEmpty.Add(string.Empty, string.Empty);

            // StringWriter reports UTF-16 by default; overriding Encoding makes the XML
            // declaration say utf-8, which matches how Deserialize encodes the text.
            using (var textWriter = new Utf8StringWriter())
            {
                xs.Serialize(textWriter, obj, xnsEmpty);
                return textWriter.ToString();
            }
        }

        public static ConfigFile Deserialize(string data)
        {
            // The text is encoded as UTF-8 bytes before parsing. Empty or malformed text makes the
            // serializer throw InvalidOperationException, which is not caught here or in Load.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                var serializer = new XmlSerializer(typeof(ConfigFile));
                return (ConfigFile)(serializer.Deserialize(stream));
            }
        }

        public void Map(ConfigFile fromConfig, object toObject)
        {
            if (_logManager != null) _logManager.WriteDebug("ConfigFileManager.Map begin");

            var fromProperties = fromConfig.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var toPropties = toObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var fromConfigPropertyInfo in fromProperties)
            {
                // Only string
                if (fromConfigPropertyInfo.PropertyType != typeof(string)) continue;

                var value = fromConfigPropertyInfo.GetValue(fromConfig);
                // Null and whitespace-only values are skipped, so a blank element in the file
                // never clears a value the target already holds.
                if (value == null) continue;

                var fromConfigValue = Convert.ToString(value);
                if (string.IsNullOrWhiteSpace(fromConfigValue)) continue;


                // Names match ignoring case, so LogLevel also fills a target property named
                // loglevel, and the first match wins. The matched property needs a public setter
                // that accepts a string, or SetValue throws.
                var toPropertyInfo = toPropties.FirstOrDefault(x => x.Name.Equals(fromConfigPropertyInfo.Name, StringComparison.OrdinalIgnoreCase));
                if (toPropertyInfo == null) continue;

                var oldValue = toPropertyInfo.GetValue(toObject);
                if (_logManager != null) _logManager.WriteDebug("ConfigFileManager.Map old {0} new {1}", oldValue, fromConfigValue);

                toPropertyInfo.SetValue(toObject, fromConfigValue);
            }

            if (_logManager != null) _logManager.WriteDebug("ConfigFileManager.Map end");
        }

        /// <summary>
        /// A null or empty argument resolves to FileName in the directory of the executing
        /// assembly, falling back to the entry assembly when Location is null or empty.
        /// </summary>
        private string GetFile(string file = null)
        {
            var filePath = file;
            if (string.IsNullOrEmpty(filePath))
            {
                var bin = Assembly.GetExecutingAssembly()?.Location;
                if (string.IsNullOrEmpty(bin))
                {
                    bin = Assembly.GetEntryAssembly()?.Location;
                }

                filePath = Path.Combine(Path.GetDirectoryName(bin), FileName);
            }

            return filePath;
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
