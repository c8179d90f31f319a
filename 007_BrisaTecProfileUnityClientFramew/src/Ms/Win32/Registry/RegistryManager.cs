using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
    /// <summary>
    ///     A Registry Manager making it simple to interact with Windows regitry from .NET code.
    /// </summary>
    public class RegistryManager : IRegistryManager
    {
        /// <summary>
        /// Each prefix ends with a backslash, so a bare hive name such as HKEY_CURRENT_USER with
        /// nothing after it matches none of them and GetHive and StripHive throw.
        /// </summary>
        private const string HKeyClassesRoot = "HKEY_CLASSES_ROOT\\";
        private const string HKeyCurrentUser = "HKEY_CURRENT_USER\\";
        private const string HKeyLocalMachine = "HKEY_LOCAL_MACHINE\\";
        private const string HKeyUsers = "HKEY_USERS\\";
        private const string HKeyCurrentConfig = "HKEY_CURRENT_CONFIG\\";

        /// <summary>
        /// True only if the key opens and the value exists; a missing key gives false rather than
        /// an exception.
        /// </summary>
        public bool HasValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey parentKey = null;
            try
            {
                parentKey = OpenSubKey(keyName, false, registryView);
                return parentKey?.GetValue(valueName) != null;
            }
            finally
            {
                parentKey?.Close();
            }
        }

        /// <summary>
        /// Returns null when the key or the value is missing, so callers cannot tell an absent
        /// value from an absent key.
        /// </summary>
        public string GetValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey parentKey = null;
            try
            {
                parentKey = OpenSubKey(keyName, false, registryView);
                var value = parentKey?.GetValue(valueName);
                if (value == null) return null;
                // Binary values come back as hex text and multi-string values are joined with
                // CRLF, so the result is always a string whatever the value kind.
                var byteArray = value as byte[];
                if (byteArray != null) return BitConverter2.BytesToHex(byteArray, false);
                var stringArray = value as string[];
                if (stringArray != null) return string.Join("\r\n", stringArray);
                return value.ToString();
            }
            finally
            {
                parentKey?.Close();
            }
        }

        /// <summary>
        /// The raw value and its kind; null and RegistryValueKind.Unknown when the key or the
        /// value is missing.
        /// </summary>
        public void GetValue(string keyName, string valueName, out object value, out RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey parentKey = null;
            try
            {
                parentKey = OpenSubKey(keyName, false, registryView);
                value = parentKey?.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                valueKind = value == null ? RegistryValueKind.Unknown : parentKey.GetValueKind(valueName);
            }
            finally
            {
                parentKey?.Close();
            }
        }

        /// <summary>
        ///     This method can be used to get value names from a key
        /// </summary>
        /// <param name="keyName">
        ///     The full name of the key, such as
        ///     HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\Session Manager\Environment
        /// </param>
        /// <param name="registryView">RegistryView.Registry32 or RegistryView.Registry64 or RegistryView.Default</param>
        /// <returns>A string array containing value names found in the specified key</returns>
        public string[] GetValueNames(string keyName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey parentKey = null;
            try
            {
                parentKey = OpenSubKey(keyName, false, registryView);
                return parentKey?.GetValueNames();
            }
            finally
            {
                parentKey?.Close();
            }
        }

        /// <summary>
        ///     This method can be used to get sub key names from a key
        /// </summary>
        /// <param name="keyName">
        ///     The full name of the key, such as
        ///     HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\Session Manager\Environment
        /// </param>
        /// <param name="registryView">RegistryView.Registry32 or RegistryView.Registry64 or RegistryView.Default</param>
        /// <returns>A string array containing sub key names found in the specified key</returns>
        public string[] GetSubKeys(string keyName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey parentKey = null;
            try
            {
                parentKey = OpenSubKey(keyName, false, registryView);
                return parentKey?.GetSubKeyNames();
            }
            finally
            {
                parentKey?.Close();
            }
        }

        /// <summary>
        ///     This method can be used to set a value
        /// </summary>
        /// <param name="keyName">
        ///     The full name of the key, such as
        ///     HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\Session Manager\Environment
        /// </param>
        /// <param name="valueName">The name of the value, such as Path</param>
        /// <param name="value">The value to set.  Should match the type associated with valueKind</param>
        /// <param name="valueKind">The type of the value.</param>
        /// <param name="registryView">RegistryView.Registry32 or RegistryView.Registry64 or RegistryView.Default</param>
        public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind,
            RegistryView registryView = RegistryView.Default)
        {
            // The key is created first because OpenSubKey returns null for a missing key and the
            // SetValue call below would then throw.
            if (!HasKey(keyName, registryView)) CreateSubKey(keyName, registryView);

            RegistryKey parentKey = null;
            try
            {
                // Opened writable, so this needs write access to the key and fails under a
                // read-only identity.
                parentKey = OpenSubKey(keyName, true, registryView);
                parentKey.SetValue(valueName, value, valueKind);
            }
            finally
            {
                parentKey?.Close();
            }
        }

        /// <summary>
        ///     This method can be used to delete a value
        /// </summary>
        /// <param name="keyName">
        ///     The full name of the key, such as
        ///     HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\Session Manager\Environment
        /// </param>
        /// <param name="valueName">The name of the value, such as Path</param>
        /// <param name="registryView">RegistryView.Registry32 or RegistryView.Registry64 or RegistryView.Default</param>
        public void DeleteValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey parentKey = null;
            try
            {
                parentKey = OpenSubKey(keyName, true, registryView);
                // The name check is case-insensitive, matching the registry, and it avoids the
                // exception DeleteValue throws when the value is absent.
                if (parentKey != null &&
                    parentKey.GetValueNames().Any(x => x.Equals(valueName, StringComparison.InvariantCultureIgnoreCase)))
                    parentKey.DeleteValue(valueName);
            }
            finally
            {
                parentKey?.Close();
            }
        }

        /// <summary>
        ///     This method can be used to see if a registry key exists
        /// </summary>
        /// <param name="keyName">
        ///     The full name of the key, such as
        ///     HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\Session Manager\Environment
        /// </param>
        /// <param name="registryView">RegistryView.Registry32 or RegistryView.Registry64 or RegistryView.Default</param>
        /// <returns>False if the key could not be opened, otherwise true</returns>
        public bool HasKey(string keyName, RegistryView registryView = RegistryView.Default)
        {
            // Both the hive handle and the sub key are disposed, so this call holds no open
            // handles when it returns.
            using (var hive = GetHive(keyName, registryView))
            {
                using (var key = hive.OpenSubKey(StripHive(keyName)))
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        ///     This method can be used to create a sub key at a specified keyName
        /// </summary>
        /// <param name="keyName">
        ///     The full name of the key, such as
        ///     HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\Session Manager\Environment\PowerShell\3\PowerShellEngine
        /// </param>
        /// <param name="registryView">RegistryView.Registry32 or RegistryView.Registry64 or RegistryView.Default</param>
        public void CreateSubKey(string keyName, RegistryView registryView = RegistryView.Default)
        {
            using (var hive = GetHive(keyName, registryView))
            {
                // The created key is disposed at once; only its existence matters here.
                using (hive.CreateSubKey(StripHive(keyName)))
                {
                }
            }
        }

        /// <summary>
        ///     This method can be used to delete a sub key and all it's subkeys and values
        /// </summary>
        /// <param name="keyName">
        ///     The full name of the key, such as
        ///     HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Control\Session Manager\Environment
        /// </param>
        /// <param name="registryView">RegistryView.Registry32 or RegistryView.Registry64 or RegistryView.Default</param>
        public void DeleteSubKeyTree(string keyName, RegistryView registryView = RegistryView.Default)
        {
            using (var hive = GetHive(keyName, registryView))
            {
                // Deleting a missing key would throw, so a missing key is treated as already
                // deleted.
                using (var subKey = hive.OpenSubKey(StripHive(keyName)))
                {
                    if (subKey == null) return;
                    hive.DeleteSubKeyTree(StripHive(keyName));
                }
            }
        }

        public void SplitRegistryKeyValue(string path, out string key, out string value)
        {
            LbrCommon.SplitKeyValue(path, out key, out value);
        }

        public void SetRegValue(string keyName, string valueName, object value, RegistryValueKind valueKind,
            RegistryView registryView = RegistryView.Default)
        {
            // SetValue does the same existence check, so the key is checked twice; either call
            // alone creates the key.
            if (!HasKey(keyName, registryView)) CreateSubKey(keyName, registryView);
            SetValue(keyName, valueName, value, valueKind, registryView);
        }

        /// <summary>
        /// The input is first encoded as UTF-16LE hex, so every character becomes two bytes, for
        /// example "A" gives 41 00.
        /// </summary>
        public byte[] StringToByteArray(string hex)
        {
            hex = StringToHex(hex);
            // Takes every even index and parses two hex digits from it; the hex length is always
            // even because each byte gives two digits.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Each character becomes at least two lowercase hex digits of its code point, so "AB"
        /// gives "4142"; characters above 0xFF give more digits.
        /// </summary>
        public string ConvertStringToHex(string asciiString)
        {
            var output = "";
            foreach (var temp in asciiString)
            {
                int valueInt = temp;
                output += $"{Convert.ToUInt32(valueInt.ToString()):x2}";
            }

            return output;
        }

        /// <summary>
        ///     Gets a RegistryKey from the hive in key name
        /// </summary>
        /// <param name="keyName">The full name of the key, starting with the hive, such as HKEY_LOCAL_MACHINE\SOFTWARE</param>
        /// <returns>The base key of the hive</returns>
        public static RegistryKey GetHive(string keyName, RegistryView registryView)
        {
            RegistryKey baseKey;
            if (keyName.ToUpperInvariant().StartsWith(HKeyClassesRoot))
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, registryView);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentUser))
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyLocalMachine))
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyUsers))
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.Users, registryView);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentConfig))
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, registryView);
            else
                throw new ArgumentException("Unexpected RegistryManager.GetHive keyName = " + keyName);
            return baseKey;
        }

        /// <summary>
        /// Removes the hive prefix and its backslash; the rest keeps its original case.
        /// </summary>
        public static string StripHive(string keyName)
        {
            string strippedKeyName;
            if (keyName.ToUpperInvariant().StartsWith(HKeyClassesRoot))
                strippedKeyName = keyName.Remove(0, HKeyClassesRoot.Length);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentUser))
                strippedKeyName = keyName.Remove(0, HKeyCurrentUser.Length);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyLocalMachine))
                strippedKeyName = keyName.Remove(0, HKeyLocalMachine.Length);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyUsers))
                strippedKeyName = keyName.Remove(0, HKeyUsers.Length);
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentConfig))
                strippedKeyName = keyName.Remove(0, HKeyCurrentConfig.Length);
            else
                throw new ArgumentException("Unexpected RegistryManager.StripHive keyName = " + keyName);
            return strippedKeyName;
        }

        /// <summary>
        /// The hive key opened here is never disposed; the caller owns only the returned sub key,
        /// which is null when the key does not exist.
        /// </summary>
        private RegistryKey OpenSubKey(string keyName, bool writable, RegistryView registryView)
        {
            return GetHive(keyName, registryView).OpenSubKey(StripHive(keyName), writable);
        }

        private string StringToHex(string input)
        {
            // Encoding.Unicode is UTF-16 little-endian, so the output has four hex digits per
            // character, in uppercase.
            var bytes = Encoding.Unicode.GetBytes(input);
            var hexBuilder = new StringBuilder(bytes.Length * 2);
            foreach (var value in bytes)
                hexBuilder.AppendFormat("{0:X2}", value);

            return hexBuilder.ToString();
        }
    }
}
