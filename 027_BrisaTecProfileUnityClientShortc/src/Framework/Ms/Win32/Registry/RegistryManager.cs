/*
 * Reads, writes and deletes Windows registry keys and values addressed by a full path that starts
 * with a hive name, such as "HKEY_LOCAL_MACHINE\SOFTWARE\App". Each operation maps the prefix to a
 * base key with `GetHive`, removes it with `StripHive`, and opens the rest under the requested
 * `RegistryView`, so the 32-bit or 64-bit registry view can be chosen. Every key it opens is
 * closed before the method returns. The read methods return false or null for a missing key, and
 * `SetValue` creates a missing key before writing. Hex conversion helpers and path splitting
 * through `LbrCommon` complete the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Ms.Win32.Registry
{
    public class RegistryManager : IRegistryManager
    {
        private const string HKeyClassesRoot = @"HKEY_CLASSES_ROOT\";
        private const string HKeyCurrentUser = @"HKEY_CURRENT_USER\";
        private const string HKeyLocalMachine = @"HKEY_LOCAL_MACHINE\";
        private const string HKeyUsers = @"HKEY_USERS\";
        private const string HKeyCurrentConfig = @"HKEY_CURRENT_CONFIG\";

        /// <summary>
        /// Returns false both for a missing key and for a missing value.
        /// </summary>
        public bool HasValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey subKey = null;
            try
            {
                subKey = OpenSubKey(keyName, false, registryView);
                return subKey?.GetValue(valueName) != null;
            }
            finally
            {
                subKey?.Close();
            }
        }

        public string GetValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey subKey = null;
            try
            {
                subKey = OpenSubKey(keyName, false, registryView);
                var value = subKey?.GetValue(valueName);

                if (value == null)
                {
                    return null;
                }

                // Binary values are rendered as hex text by `BitConverter2`, and multi-string
                // values as one string with CRLF between entries. Any other kind, such as a DWORD,
                // uses `ToString`, so 255 becomes "255".
                if (value is byte[] bytes)
                {
                    return BitConverter2.BytesToHex(bytes, false);
                }

                if (value is string[] strings)
                {
                    return string.Join("\r\n", strings);
                }

                return value.ToString();
            }
            finally
            {
                subKey?.Close();
            }
        }

        public string[] GetValueNames(string keyName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey subKey = null;
            try
            {
                subKey = OpenSubKey(keyName, false, registryView);
                // Returns null, not an empty array, when the key does not exist.
                return subKey?.GetValueNames();
            }
            finally
            {
                subKey?.Close();
            }
        }

        public string[] GetSubKeys(string keyName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey subKey = null;
            try
            {
                subKey = OpenSubKey(keyName, false, registryView);
                return subKey?.GetSubKeyNames();
            }
            finally
            {
                subKey?.Close();
            }
        }

        public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default)
        {
            // `OpenSubKey` yields null for a missing key, so the key is created first; without
            // this, the `SetValue` call below would fail on a null reference.
            if (!HasKey(keyName, registryView))
            {
                CreateSubKey(keyName, registryView);
            }

            RegistryKey registryKey = null;
            try
            {
                registryKey = OpenSubKey(keyName, true, registryView);
                registryKey.SetValue(valueName, value, valueKind);
            }
            finally
            {
                registryKey?.Close();
            }
        }

        public void DeleteValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default)
        {
            RegistryKey registryKey = null;

            try
            {
                registryKey = OpenSubKey(keyName, true, registryView);
                // The name check is case-insensitive, like registry value names. It makes deleting
                // an absent value, or a value under a missing key, a no-op, because
                // `RegistryKey.DeleteValue(name)` throws when the value is absent.
                if (registryKey != null && registryKey.GetValueNames().Any(x => x.Equals(valueName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    registryKey.DeleteValue(valueName);
                }
            }
            finally
            {
                registryKey?.Close();
            }
        }

        public bool HasKey(string keyName, RegistryView registryView = RegistryView.Default)
        {
            // Both the base key and the probed subkey are disposed on return; only existence is
            // reported.
            using (var hkey = GetHive(keyName, registryView))
            using (var subKey = hkey.OpenSubKey(StripHive(keyName)))
            {
                return subKey != null;
            }
        }

        public void CreateSubKey(string keyName, RegistryView registryView = RegistryView.Default)
        {
            using (var hkey = GetHive(keyName, registryView))
            using (hkey.CreateSubKey(StripHive(keyName)))
            {
            }
        }

        public void DeleteSubKeyTree(string keyName, RegistryView registryView = RegistryView.Default)
        {
            using (var hkey = GetHive(keyName, registryView))
            using (var subKey = hkey.OpenSubKey(StripHive(keyName)))
            {
                // A missing key is ignored, so deleting a tree that is not there does nothing.
                if (subKey == null)
                {
                    return;
                }

                hkey.DeleteSubKeyTree(StripHive(keyName));
            }
        }

        public void SplitRegistryKeyValue(string path, out string key, out string value)
        {
            LbrCommon.SplitKeyValue(path, out key, out value);
        }

        /// <summary>
        /// Returns the UTF-16 little-endian bytes of the input text. `StringToHex` writes them as
        /// hex and each pair of characters is parsed back, so "A" becomes "4100" and then [0x41,
        /// 0x00].
        /// </summary>
        public byte[] StringToByteArray(string hex)
        {
            hex = StringToHex(hex);

            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public string ConvertStringToHex(string asciiString)
        {
            string hex = "";
            foreach (var c in asciiString)
            {
                int tmp = c;
                // Each character's code is written as lowercase hex with at least two digits, so
                // "Az" gives "417a". A character above 0xFF gives more digits, for example U+0100
                // gives "100".
                hex += $"{Convert.ToUInt32(tmp.ToString()):x2}";
            }

            return hex;
        }

        /// <summary>
        /// Matching needs the trailing backslash in each prefix, so a bare "HKEY_CURRENT_USER" or
        /// short forms such as "HKCU\..." throw `ArgumentException`. The caller owns the returned
        /// base key and must dispose it.
        /// </summary>
        public static RegistryKey GetHive(string keyName, RegistryView registryView)
        {
            RegistryKey registryKey;

            if (keyName.ToUpperInvariant().StartsWith(HKeyClassesRoot, StringComparison.InvariantCultureIgnoreCase))
            {
                registryKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, registryView);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentUser, StringComparison.InvariantCultureIgnoreCase))
            {
                registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, registryView);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyLocalMachine, StringComparison.InvariantCultureIgnoreCase))
            {
                registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyUsers, StringComparison.InvariantCultureIgnoreCase))
            {
                registryKey = RegistryKey.OpenBaseKey(RegistryHive.Users, registryView);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentConfig, StringComparison.InvariantCultureIgnoreCase))
            {
                registryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, registryView);
            }
            else
            {
                throw new ArgumentException($"Unexpected RegistryManager.GetHive keyName = {keyName}");
            }

            return registryKey;
        }

        /// <summary>
        /// Removes the hive prefix and its backslash, so "HKEY_LOCAL_MACHINE\SOFTWARE\App" becomes
        /// "SOFTWARE\App"; it rejects the same inputs as `GetHive`.
        /// </summary>
        public static string StripHive(string keyName)
        {
            string strippedKeyName;

            if (keyName.ToUpperInvariant().StartsWith(HKeyClassesRoot, StringComparison.InvariantCultureIgnoreCase))
            {
                strippedKeyName = keyName.Remove(0, HKeyClassesRoot.Length);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentUser, StringComparison.InvariantCultureIgnoreCase))
            {
                strippedKeyName = keyName.Remove(0, HKeyCurrentUser.Length);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyLocalMachine, StringComparison.InvariantCultureIgnoreCase))
            {
                strippedKeyName = keyName.Remove(0, HKeyLocalMachine.Length);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyUsers, StringComparison.InvariantCultureIgnoreCase))
            {
                strippedKeyName = keyName.Remove(0, HKeyUsers.Length);
            }
            else if (keyName.ToUpperInvariant().StartsWith(HKeyCurrentConfig, StringComparison.InvariantCultureIgnoreCase))
            {
                strippedKeyName = keyName.Remove(0, HKeyCurrentConfig.Length);
            }
            else
            {
                throw new ArgumentException($"Unexpected RegistryManager.StripHive keyName = {keyName}");
            }

            return strippedKeyName;
        }

        private RegistryKey OpenSubKey(string keyName, bool writable, RegistryView registryView)
        {
            // The base key is disposed once the child is opened. The returned subkey, or null when
            // the key is missing, belongs to the caller, and each public method here closes it in
            // a `finally` block.
            using (var hKey = GetHive(keyName, registryView))
            {
                return hKey.OpenSubKey(StripHive(keyName), writable);
            }
        }

        private string StringToHex(string input)
        {
            // `Encoding.Unicode` is UTF-16 little-endian, so every character yields at least two
            // bytes and four uppercase hex digits, for example "A" gives "4100".
            var bytes = System.Text.Encoding.Unicode.GetBytes(input);

            var builder = new System.Text.StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                builder.AppendFormat("{0:X2}",b);

            return builder.ToString();
        }
    }
}
