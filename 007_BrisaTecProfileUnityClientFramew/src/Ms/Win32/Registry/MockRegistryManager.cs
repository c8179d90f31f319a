/*
 * Stands in for a registry manager by keeping keys and values in memory as strings, keyed by the
 * full key path. Reads return stored values first, and an unknown value is fetched once from the
 * real registry and remembered. Writes, deletes and subkey listings act only on the in-memory map.
 * The registry view and value kind arguments are not consulted.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
	public class MockRegistryManager : IRegistryManager
	{
		/// <summary>
		/// Maps each full key path to its value names and their string forms; a null value is
		/// stored as null.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, string>> _data = new Dictionary<string,Dictionary<string,string>>();

		public bool HasValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
		{
			return _data.ContainsKey(keyName) && _data[keyName].ContainsKey(valueName);
		}

		public string GetValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
		{
			// A value cached as null still counts as present, so later calls return null without
			// reading the registry again.
			if (HasValue(keyName, valueName))
				return _data[keyName][valueName];
			var value = Microsoft.Win32.Registry.GetValue(keyName, valueName, null);
			// The key entry must exist before the indexer assignment below, or that lookup would
			// throw.
			if(!HasKey(keyName)) CreateSubKey(keyName);
			_data[keyName][valueName] = value == null ? null : value.ToString();
			return value == null ? null : value.ToString();
		}
		public void GetValue(string keyName, string valueName, out object value, out RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default)
		{
			throw new NotImplementedException("you need it? implement it!");
		}

		public string[] GetValueNames(string keyName, RegistryView registryView = RegistryView.Default)
		{
			// A missing key gives null rather than an empty array.
			if (!_data.ContainsKey(keyName)) return null;
			return _data[keyName].Keys.ToArray();
		}

		public string[] GetSubKeys(string keyName, RegistryView registryView = RegistryView.Default)
		{
			if (!_data.ContainsKey(keyName)) return null;
			// For keys "A", "A\B\C" and "A\D", asking for "A" strips the prefix and leading
			// backslashes, keeps the first segment, and drops the empty one: ["B", "D"].
			return _data.Keys.Where(x => x.StartsWith(keyName)).Select(x => x.Replace(keyName, "").TrimStart(new[] {'\\'})).Select(x => x.Contains("\\") ? x.Split(new[] {'\\'})[0] : x).Where(x => !String.IsNullOrEmpty(x)).ToArray();
		}

		public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default)
		{
			if (!HasKey(keyName)) CreateSubKey(keyName);
			_data[keyName][valueName] = value == null ? null : value.ToString();
		}

		public void DeleteValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
		{
			if(HasValue(keyName, valueName)) _data[keyName].Remove(valueName);
		}

		public void CreateSubKey(string keyName, RegistryView registryView = RegistryView.Default)
		{
			if (!HasKey(keyName)) _data[keyName] = new Dictionary<string, string>();
		}

		public void DeleteSubKeyTree(string keyName, RegistryView registryView = RegistryView.Default)
		{
			// The matching keys are copied with ToList first because removing entries while
			// enumerating the dictionary would throw; the key itself also matches and is removed.
			foreach (var key in _data.Where(keyValuePair => keyValuePair.Key.StartsWith(keyName)).Select(keyValuePair => keyValuePair.Key).ToList())
			{
				_data.Remove(key);
			}
		}

		public bool HasKey(string keyName, RegistryView registryView = RegistryView.Default)
		{
			return _data.ContainsKey(keyName);
		}


		public void SplitRegistryKeyValue(string path, out string key, out string value)
		{
			// For "HKEY_CURRENT_USER\Software\X" this gives value "X" and key
			// "HKEY_CURRENT_USER\Software"; a path with no backslash makes Substring throw.
			string[] splitPath = path.Split(new char[] { '\\' });
			value = splitPath[splitPath.Length - 1];
			key = path.Substring(0, path.Length - value.Length - 1);
		}

		#region Support Classes

		public byte[] StringToByteArray(string hex)
		{
			throw new NotImplementedException();
		}

		public string ConvertStringToHex(string asciiString)
		{
			throw new NotImplementedException();
		}
		public StringBuilder ExportRegistryTree(string path)
		{
			throw new NotImplementedException();
		}

		public StringBuilder ExportRegistryKey(string path)
		{
			throw new NotImplementedException();
		}

		public StringBuilder ExportRegistryValue(string path, string value)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
