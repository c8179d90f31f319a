/*
 * Reads, writes and deletes an XML file holding a ConfigFile, which by default sits beside the
 * running assembly, and copies its values onto other objects. Load resolves the path through
 * GetFile, returns null when the file is absent, and otherwise deserializes it. Update passes the
 * loaded result to Map, which matches properties by name using reflection. Serialize and
 * Deserialize do the XML conversion behind ToString and FromString.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Startup35
{
	public interface IConfigFileManager
	{
		void Update(object toObject, string file = null);
	}

	public class ConfigFileManager : IConfigFileManager
	{
		private const string FileName = "BrisaTec.ProfileUnity.Client.Common.config";

		/// <summary>
		/// When the file is absent, toObject is left untouched. A file that exists but is not valid
		/// XML makes deserialization throw.
		/// </summary>
		public void Update(object toObject, string file = null)
		{
			var configFromFile = Load(file);
			if (configFromFile == null)
			{
				return;
			}

			Map(configFromFile, toObject);
		}

		/// <summary>
		/// Rereads the file on every call and returns null when the file is missing.
		/// </summary>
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
			var fullFile = GetFile(file);
			if (!File.Exists(fullFile))
			{
				return null;
			}

			var data = File.ReadAllText(fullFile);
			return FromString(data);
		}

		public void Save(ConfigFile config, string file = null)
		{
			var data = ToString(config);
			File.WriteAllText(GetFile(file), data);
		}

		public void Delete(string file = null)
		{
			var fullFile = GetFile(file);
			if (!File.Exists(fullFile))
			{
				return;
			}
			File.Delete(fullFile);
		}

		public ConfigFile FromString(string data)
		{
			return Deserialize(data);
		}

		public string ToString(ConfigFile config)
		{
			return Serialize(config);
		}

		/// <summary>
		/// Mapping the empty prefix to the empty namespace keeps the xsi and xsd declarations off
		/// the root element. The UTF-8 writer makes the XML declaration say utf-8 instead of the
		/// StringWriter default of utf-16.
		/// </summary>
		public string Serialize(ConfigFile obj)
		{
			var serializer = new XmlSerializer(typeof(ConfigFile));
			var namespaces = new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);

			using (var stringWriter = new Utf8StringWriter())
			{
				serializer.Serialize(stringWriter, obj, namespaces);
				return stringWriter.ToString();
			}
		}

		public static ConfigFile Deserialize(string data)
		{
			using (var memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data)))
			{
				var serializer = new XmlSerializer(typeof(ConfigFile));
				return (ConfigFile)serializer.Deserialize(memoryStream);
			}
		}

		/// <summary>
		/// Only string properties of fromConfig that are neither null nor empty are copied, each
		/// onto the public property of toObject whose name matches ignoring case, and unmatched
		/// names are skipped. The target property needs a setter that accepts a string, or SetValue
		/// throws. For example, LogPath "C:\logs" sets a target property named LOGPATH, while an
		/// empty S3ServiceUrl leaves the target's value as it was.
		/// </summary>
		public void Map(ConfigFile fromConfig, object toObject)
		{
			var fromConfigPropertyInfos = fromConfig.GetType()
				.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			var toInstancePropertyInfos = toObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

			foreach (var fromConfigPropertyInfo in fromConfigPropertyInfos)
			{
				if (fromConfigPropertyInfo.PropertyType != typeof(string))
				{
					continue;
				}

				var value = fromConfigPropertyInfo.GetValue(fromConfig, null);
				if (value == null)
				{
					continue;
				}

				var valueAsString = Convert.ToString(value);
				if (string.IsNullOrEmpty(valueAsString))
				{
					continue;
				}

				var tuPropertyInfo =
					toInstancePropertyInfos.FirstOrDefault(x =>
						x.Name.Equals(fromConfigPropertyInfo.Name, StringComparison.OrdinalIgnoreCase));
				if (tuPropertyInfo == null)
				{
					continue;
				}

				tuPropertyInfo.GetValue(toObject, null);
				tuPropertyInfo.SetValue(toObject, valueAsString, null);
			}
		}

		/// <summary>
		/// A null or empty argument means the default file name in the executing assembly's folder,
		/// falling back to the entry assembly when the first has no location. Any other value is
		/// used as given.
		/// </summary>
		private string GetFile(string file = null)
		{
			var result = file;
			if (string.IsNullOrEmpty(result))
			{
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
