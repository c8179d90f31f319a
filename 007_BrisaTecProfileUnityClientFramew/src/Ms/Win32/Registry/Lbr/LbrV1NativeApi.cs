/*
 * Reads, enumerates, writes, creates and deletes Windows registry keys and values through P/Invoke
 * calls into advapi32. Public methods take either a full path such as
 * HKEY_CURRENT_USER\Software\App, which SplitKey and SplitKeyValue break up, or a RootKey plus a
 * relative subkey; the string overloads only split and forward. Most methods open a handle, do
 * their work and close it in a finally block. The CreateKey and WriteBinary overloads that take
 * ref handle arguments keep a handle open between calls, and the caller closes it with
 * RegCloseKey. Value reads return LbrV1KeyValue entries holding the raw bytes and the reported
 * value type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    internal class LbrV1NativeApi
    {
        /// <summary>
        /// The values are the predefined registry handles, so a member is passed straight to the
        /// API as the hKey argument. Member names equal the path prefixes SplitKey matches, and
        /// ToString rebuilds those prefixes when KeyName strings are made.
        /// </summary>
        public enum RootKey : uint
        {
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003,
            HKEY_PERFORMANCE_DATA = 0x80000004,
            HKEY_CURRENT_CONFIG = 0x80000005,
            HKEY_DYN_DATA = 0x80000006,
        }

        /// <summary>
        /// Win32 access rights passed as samDesired. KEY_WOW64_32KEY is OR'ed in when
        /// access32BitRegistry is set, which opens the 32-bit registry view.
        /// </summary>
        private const int KEY_ALL_ACCESS = 0xF003F;
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
        /// <summary>
        /// Win32 success code; any other return value from the calls below is treated as failure.
        /// </summary>
        private const int ERROR_NONE = 0;
        /// <summary>
        /// Capacity of the name buffers. The in/out name lengths are reset to it before each
        /// enumeration call, because the API overwrites them with the length actually written.
        /// </summary>
        private const int MAX_KEY_LENGTH = 255;
        private const int KEY_WOW64_32KEY = 0x0200;
        private const int KEY_WOW64_64KEY = 256;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegOpenKeyEx(
            RootKey hKey,
            [MarshalAs(UnmanagedType.LPWStr)] string subKey,
            int options,
            int samDesired,
            ref UIntPtr phkResult);

        /// <summary>
        /// This overload takes the value type as IntPtr so that null can be passed; it serves the
        /// second, data-fetching call.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegEnumValue(UIntPtr hKey, uint dwIndex, StringBuilder lpValueName, ref uint lpcValueName,
            IntPtr lpReserved, IntPtr lpType, IntPtr lpData, ref Int32 lpcbData);

        /// <summary>
        /// This overload receives the value type; it serves the first call, which asks only for the
        /// type and the data size.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegEnumValue(UIntPtr hKey, uint dwIndex, StringBuilder lpValueName, ref uint lpcValueName,
            IntPtr lpReserved, ref RegistryValueType lpType, IntPtr lpData, ref Int32 lpcbData);

        /// <summary>
        /// Deletes a value directly under a predefined root.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegDeleteValue(RootKey hKey, string lpValueName);

        /// <summary>
        /// Handle-based variant bound to the same native entry point; DeleteValue uses it on a key
        /// it has opened.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegDeleteValue", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegDeleteValue(UIntPtr hKey, string lpValueName);

        /// <summary>
        /// The class is skipped with null pointers, and callers discard the last-write time.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegEnumKeyEx(UIntPtr hKey, uint index, StringBuilder lpName, ref uint lpcbName, IntPtr reserved, IntPtr lpClass, IntPtr lpcbClass, out long lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegSetValueEx(
            UIntPtr hKey,
            [MarshalAs(UnmanagedType.LPWStr)] string lpValueName,
            int Reserved,
            uint dwType,
            byte[] lpData,
            int cbData
        );

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegCreateKeyEx(RootKey hKey, string lpSubKey, int reserved, string lpClass, int dwOptions,
            int samDesired, IntPtr lpSecurityAttributes, ref UIntPtr phkResult, out int lpdwDisposition);

        /// <summary>
        /// Deletes a subkey together with all its subkeys and values.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegDeleteTree(UIntPtr hKey, string lpSubKey);

        /// <summary>
        /// Public so that callers holding handles from the caching CreateKey and WriteBinary
        /// overloads can release them.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Maps the leading hive name of a full path, case-insensitively, to a RootKey and returns
        /// the rest without the separating backslash. Any other prefix throws.
        /// </summary>
        public static void SplitKey(string fullKey, out RootKey rootKey, out string subKey)
        {
            if (fullKey.StartsWith("HKEY_CURRENT_USER", StringComparison.InvariantCultureIgnoreCase))
                rootKey = RootKey.HKEY_CURRENT_USER;
            else if (fullKey.StartsWith("HKEY_LOCAL_MACHINE", StringComparison.InvariantCultureIgnoreCase))
                rootKey = RootKey.HKEY_LOCAL_MACHINE;
            else if (fullKey.StartsWith("HKEY_USERS", StringComparison.InvariantCultureIgnoreCase))
                rootKey = RootKey.HKEY_USERS;
            else if (fullKey.StartsWith("HKEY_CLASSES_ROOT", StringComparison.InvariantCultureIgnoreCase))
                rootKey = RootKey.HKEY_CLASSES_ROOT;
            else if (fullKey.StartsWith("HKEY_CURRENT_CONFIG", StringComparison.InvariantCultureIgnoreCase))
                rootKey = RootKey.HKEY_CURRENT_CONFIG;
            else if (fullKey.StartsWith("HKEY_DYN_DATA", StringComparison.InvariantCultureIgnoreCase))
                rootKey = RootKey.HKEY_DYN_DATA;
            else if (fullKey.StartsWith("HKEY_PERFORMANCE_DATA", StringComparison.InvariantCultureIgnoreCase))
                rootKey = RootKey.HKEY_PERFORMANCE_DATA;
            else
            {
                throw new Exception("unknown root for " + fullKey);
            }
            // The prefix is the enum name plus one backslash. For HKEY_LOCAL_MACHINE\Software\App
            // the length is 18 + 1 = 19, so subKey becomes Software\App. A bare HKEY_USERS (10 <=
            // 11) gives an empty subKey.
            int rootKeyPrefixLength = rootKey.ToString().Length + 1;
            subKey = fullKey.Length <= rootKeyPrefixLength ? "" : fullKey.Substring(rootKeyPrefixLength);
        }

        /// <summary>
        /// Splits the path and appends its entries to results; the list is shared across calls and
        /// only appended to.
        /// </summary>
        public static void EnumKeysAndValues(string fullKey, List<LbrV1KeyValue> results, bool recusive)
        {
            SplitKey(fullKey, out RootKey rootKey, out string subKey);
            EnumKeysAndValues(rootKey, subKey, results, recusive);
        }

        /// <summary>
        /// Appends the key's values, or one IsKey entry with no value name when the key exists but
        /// has no values. With recusive set it then visits each subkey depth-first, so each key's
        /// entries come before those of its children.
        /// </summary>
        public static void EnumKeysAndValues(RootKey rootKey, string key, List<LbrV1KeyValue> results, bool recusive)
        {
            // EnumValues returns null when the key cannot be opened, while EnumKeys returns an
            // empty list, so the foreach below never sees null.
            var values = EnumValues(rootKey, key);
            var keys = EnumKeys(rootKey, key);
            if (values != null && values.Count > 0)
            {
                results.AddRange(values);
            }
            else if (KeyExists(rootKey, key))
            {
                var lastChanceResult = new LbrV1KeyValue();

                lastChanceResult.RegistryValueType = RegistryValueType.RegNone;
                lastChanceResult.IsKey = true;
                // KeyName is the full path. An empty key gives just the hive name, and Software\
                // gives HKEY_CURRENT_USER\Software\, which is trimmed below to
                // HKEY_CURRENT_USER\Software.
                lastChanceResult.KeyName = key == "" ? rootKey.ToString() : rootKey + "\\" + key;
                if (lastChanceResult.KeyName.EndsWith("\\"))
                {
                    lastChanceResult.KeyName = lastChanceResult.KeyName.Substring(0, lastChanceResult.KeyName.Length - 1);
                }
                lastChanceResult.ValueName = null;
                lastChanceResult.Value = null;
                results.Add(lastChanceResult);
            }
            if (!recusive)
            {
                return;
            }
            foreach (var subKey in keys)
            {
                string newKey;
                // Joins a child name to its parent with one backslash; at the hive root the child
                // name is the whole relative path.
                if (key == "")
                {
                    newKey = subKey;
                }
                else
                {
                    newKey = key.EndsWith("\\") ? key + subKey : key + "\\" + subKey;
                }
                EnumKeysAndValues(rootKey, newKey, results, true);
            }
        }

        /// <summary>
        /// Lists every value of one key with its type and raw bytes, or returns null when the key
        /// cannot be opened with query access.
        /// </summary>
        public static List<LbrV1KeyValue> EnumValues(RootKey rootKey, string subKey, bool access32BitRegistry = false)
        {
            var result = new List<LbrV1KeyValue>();

            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_QUERY_VALUE : KEY_QUERY_VALUE;
                if (RegOpenKeyEx(rootKey, subKey, 0, openKeyType, ref hKey) != ERROR_NONE)
                {
                    return null;
                }

                var valueName = new StringBuilder(MAX_KEY_LENGTH);
                RegistryValueType lpType = RegistryValueType.RegNone;

                int err;
                uint index = 0;

                // Each value is read in two calls with the same index. The first gets the name,
                // type and data size; the second fills a buffer of that size.
                do
                {
                    UInt32 cValueName = MAX_KEY_LENGTH;
                    Int32 lpcbData = 0;
                    err = RegEnumValue(
                    hKey,
                    index,
                    valueName,
                    ref cValueName,
                    IntPtr.Zero,
                    ref lpType,
                    IntPtr.Zero,
                    ref lpcbData
                    );

                    // continue jumps to the while test, which sees the non-zero err and ends the
                    // loop. So the first failing call, including the end-of-items status, stops
                    // enumeration.
                    if (err != ERROR_NONE)
                    {
                        ++index;
                        continue;
                    }

                    // A zero-length value skips the second call and is still added with an empty
                    // array, because err keeps the first call's success.
                    byte[] data = new byte[lpcbData];

                    if (data.Length != 0)
                    {
                        // Unmanaged buffer for the data, freed in finally even if the copy throws.
                        IntPtr ptrData = System.Runtime.InteropServices.Marshal.AllocHGlobal(lpcbData);
                        try
                        {
                            // Reset because the first call overwrote cValueName with the name
                            // length.
                            cValueName = MAX_KEY_LENGTH;
                            err = RegEnumValue(
                                hKey,
                                index,
                                valueName,
                                ref cValueName,
                                IntPtr.Zero,
                                IntPtr.Zero,
                                ptrData,
                                ref lpcbData
                            );
                            // Copies as many bytes as the first call reported.
                            System.Runtime.InteropServices.Marshal.Copy(ptrData, data, 0, data.Length);
                        }
                        finally
                        {
                            if (ptrData != IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrData);
                        }
                    }


                    // lpType still holds the type from the first call, because the second call
                    // does not ask for it.
                    if (err == ERROR_NONE)
                    {
                        // KeyName is built as in EnumKeysAndValues, e.g.
                        // HKEY_CURRENT_USER\Software, and any trailing backslash is removed below.
                        var keyValue = new LbrV1KeyValue
                        {
                            RegistryValueType = lpType,
                            IsKey = false,
                            KeyName = (subKey == "" ? rootKey.ToString() : rootKey + "\\" + subKey),
                            ValueName = valueName.ToString(),
                            Value = data,
                        };
                        if (keyValue.KeyName.EndsWith("\\"))
                        {
                            keyValue.KeyName = keyValue.KeyName.Substring(0, keyValue.KeyName.Length - 1);
                        }
                        result.Add(keyValue);
                    }

                    ++index;
                }
                while (err == ERROR_NONE);


                return result;
            }
            finally
            {
                // Closes the handle on every exit path whenever one was obtained.
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        /// <summary>
        /// Looks up one value from a path that ends in its name. For example,
        /// HKEY_CURRENT_USER\Software\App\Name gives key Software\App under HKEY_CURRENT_USER and
        /// value Name.
        /// </summary>
        public static LbrV1KeyValue EnumValue(string fullKeyAndValue)
        {
            string keyWithoutValue, value;
            SplitKeyValue(fullKeyAndValue, out keyWithoutValue, out value);
            RootKey rootKey;
            string subKey;
            SplitKey(keyWithoutValue, out rootKey, out subKey);
            return EnumValue(rootKey, subKey, value);
        }

        /// <summary>
        /// Walks the key's values in index order with the same two-call read as EnumValues. It
        /// returns the first value whose name equals inputValueName exactly, using a case-sensitive
        /// ordinal comparison. It returns null when the key cannot be opened or no value matches.
        /// </summary>
        public static LbrV1KeyValue EnumValue(RootKey rootKey, string subKey, string inputValueName, bool access32BitRegistry = false)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_QUERY_VALUE : KEY_QUERY_VALUE;
                if (RegOpenKeyEx(
                    rootKey,
                    subKey,
                    0,
                    openKeyType,
                    ref hKey) != ERROR_NONE)
                {
                    return null;
                }

                var valueName = new StringBuilder(MAX_KEY_LENGTH);
                RegistryValueType lpType = RegistryValueType.RegNone;

                int err;
                uint index = 0;

                do
                {
                    UInt32 cValueName = MAX_KEY_LENGTH;
                    Int32 lpcbData = 0;
                    err = RegEnumValue(
                    hKey,
                    index,
                    valueName,
                    ref cValueName,
                    IntPtr.Zero,
                    ref lpType,
                    IntPtr.Zero,
                    ref lpcbData
                    );

                    if (err != ERROR_NONE)
                    {
                        ++index;
                        continue;
                    }

                    byte[] data = new byte[lpcbData];

                    if (data.Length != 0)
                    {
                        IntPtr ptrData = System.Runtime.InteropServices.Marshal.AllocHGlobal(lpcbData);
                        try
                        {
                            cValueName = MAX_KEY_LENGTH;
                            err = RegEnumValue(
                                hKey,
                                index,
                                valueName,
                                ref cValueName,
                                IntPtr.Zero,
                                IntPtr.Zero,
                                ptrData,
                                ref lpcbData
                            );
                            System.Runtime.InteropServices.Marshal.Copy(ptrData, data, 0, data.Length);
                        }
                        finally
                        {
                            if (ptrData != IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrData);
                        }
                    }

                    if (err == ERROR_NONE)
                    {
                        if (valueName.ToString() == inputValueName)
                        {
                            return new LbrV1KeyValue
                            {
                                RegistryValueType = lpType,
                                IsKey = false,
                                KeyName = (subKey == "" ? rootKey.ToString() : rootKey + "\\" + subKey),
                                ValueName = valueName.ToString(),
                                Value = data,
                            };
                        }
                    }


                    ++index;
                }
                while (err == ERROR_NONE);

                // Reached when enumeration ends without a match.
                return null;
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        /// <summary>
        /// Opens the key with full access and deletes the named value through the handle-based
        /// overload; returns false if either the open or the delete fails.
        /// </summary>
        public static bool DeleteValue(RootKey rootKey, string subKey, string inputValueName, bool access32BitRegistry = false)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_ALL_ACCESS : KEY_ALL_ACCESS;
                if (RegOpenKeyEx(
                    rootKey,
                    subKey,
                    0,
                    openKeyType,
                    ref hKey) != ERROR_NONE)
                {
                    return false;
                }
                return RegDeleteValue(hKey, inputValueName) == ERROR_NONE;
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }



        /// <summary>
        /// Returns the names, not full paths, of the key's immediate subkeys that can themselves be
        /// opened with query access. If the key itself cannot be opened, the result is an empty
        /// list, not null.
        /// </summary>
        public static List<string> EnumKeys(RootKey rootKey, string subKey, bool access32BitRegistry = false)
        {
            UIntPtr hKey = UIntPtr.Zero;
            var keyName = new StringBuilder(MAX_KEY_LENGTH);
            var result = new List<string>();
            try
            {
                int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_ENUMERATE_SUB_KEYS : KEY_ENUMERATE_SUB_KEYS;
                if (RegOpenKeyEx(
                    rootKey,
                    subKey,
                    0,
                    openKeyType,
                    ref hKey) != ERROR_NONE)
                {
                    return result;
                }

                int err;
                uint index = 0;
                do
                {
                    // This in/out length is reset to the buffer capacity on each pass, because the
                    // API replaces it with the length of the written name.
                    uint cSubKey = MAX_KEY_LENGTH;
                    long lastWriteTime;
                    err = RegEnumKeyEx(hKey, index, keyName, ref cSubKey, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out lastWriteTime);
                    // Only successfully enumerated names are probed; the loop stops at the first
                    // non-zero status.
                    if (err == 0)
                    {
                        UIntPtr tempKey = UIntPtr.Zero;
                        try
                        {
                            // some names might not be accessible, and lead to a null being returned for the hKey
                            // so do a quick test access for each name, and only if successful is it ok to use the name
                            string newKey = subKey == "" ? keyName.ToString() : (subKey.EndsWith("\\") ? subKey + keyName : subKey + "\\" + keyName);
                            // The probe needs only query access, and its handle is closed straight
                            // away in finally.
                            int openKeyTypeBasic = access32BitRegistry ? KEY_WOW64_32KEY | KEY_QUERY_VALUE : KEY_QUERY_VALUE;
                            if (RegOpenKeyEx(
                                rootKey,
                                newKey,
                                0,
                                openKeyTypeBasic,
                                ref tempKey) == ERROR_NONE)
                            {
                                result.Add(keyName.ToString());
                            }
                        }
                        finally
                        {
                            if (tempKey != UIntPtr.Zero)
                            {
                                RegCloseKey(tempKey);
                            }
                        }
                    }
                    ++index;
                }
                while (err == ERROR_NONE);
                return result;
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        /// <summary>
        /// Splits the path and writes without the 32-bit view flag.
        /// </summary>
        public static bool WriteBinary(string fullKey, string value, RegistryValueType registryValueType, ref byte[] data)
        {
            RootKey rootKey;
            string subKey;
            SplitKey(fullKey, out rootKey, out subKey);
            return WriteBinary(rootKey, subKey, value, registryValueType, ref data);
        }

        /// <summary>
        /// Opens the key with full access, creating it when the open fails, then sets the value.
        /// Returns true only when RegSetValueEx succeeds.
        /// </summary>
        public static bool WriteBinary(RootKey rootKey, string subKey, string value, RegistryValueType registryValueType, ref byte[] data, bool access32BitRegistry = false)
        {
            UIntPtr hKey = UIntPtr.Zero;
            // The type goes through a byte cast, so only the low eight bits of the enum value
            // reach RegSetValueEx as dwType.
            UInt32 dwType = (byte)registryValueType;
            try
            {
                {
                    int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_ALL_ACCESS : KEY_ALL_ACCESS;
                    if (RegOpenKeyEx(
                        rootKey,
                        subKey,
                        0,
                        openKeyType,
                        ref hKey) == ERROR_NONE)
                    {
                        // Null data is written with a size of zero.
                        int dataSize = data == null ? 0 : data.Length;
                        if (RegSetValueEx(hKey, value, 0, dwType, data, dataSize) == ERROR_NONE)
                        {
                            return true;
                        }
                    }
                    else // key not found, create it
                    {
                        // The created key's handle lands in hKey, so the finally block closes it
                        // on this path too.
                        if (RegCreateKey(rootKey, subKey, ref hKey, access32BitRegistry) == ERROR_NONE)
                        {
                            int dataSize = data == null ? 0 : data.Length;
                            if (RegSetValueEx(hKey, value, 0, dwType, data, dataSize) == ERROR_NONE)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        /// <summary>
        /// Splits the path and creates the key under its hive.
        /// </summary>
        public static bool CreateKey(string fullKey)
        {
            RootKey rootKey;
            string subKey;
            SplitKey(fullKey, out rootKey, out subKey);
            return CreateKey(rootKey, subKey);
        }

        /// <summary>
        /// RegCreateKeyEx opens the key when it already exists, so true means the key is present
        /// afterwards. The handle is not kept.
        /// </summary>
        public static bool CreateKey(RootKey rootKey, string subKey, bool access32BitRegistry = false)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                return RegCreateKey(rootKey, subKey, ref hKey, access32BitRegistry) == ERROR_NONE;
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        /// <summary>
        /// Opens the hive itself (null subkey) with full access and removes subKey with everything
        /// beneath it through RegDeleteTree. subKey is relative to the hive.
        /// </summary>
        public static bool DeleteKey(RootKey rootKey, string subKey, bool access32BitRegistry = false)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_ALL_ACCESS : KEY_ALL_ACCESS;
                if (RegOpenKeyEx(
                    rootKey,
                    null,
                    0,
                    openKeyType,
                    ref hKey) != ERROR_NONE)
                {
                    return false;
                }
                return RegDeleteTree(hKey, subKey) == ERROR_NONE;
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        public static bool KeyExists(string fullKey)
        {
            RootKey rootKey;
            string subKey;
            SplitKey(fullKey, out rootKey, out subKey);
            return KeyExists(rootKey, subKey);
        }

        /// <summary>
        /// Existence is tested by opening the key with query access, so a key that exists but
        /// cannot be opened also yields false.
        /// </summary>
        public static bool KeyExists(RootKey rootKey, string subKey, bool access32BitRegistry = false)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_QUERY_VALUE : KEY_QUERY_VALUE;
                return (
                    RegOpenKeyEx(
                    rootKey,
                    subKey,
                    0,
                    openKeyType,
                    ref hKey) == ERROR_NONE);
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
        }

        /// <summary>
        /// Splits off the text after the last backslash: Software\App\Name gives key Software\App
        /// and value Name.
        /// </summary>
        public static void SplitKeyValue(string path, out string key, out string value)
        {
            // just strip off the bit after the last \
            string[] parts = path.Split(new char[] { '\\' });
            value = parts[parts.Length - 1];
            // A path with no backslash makes the length negative, so Substring throws; a trailing
            // backslash gives an empty value name.
            key = path.Substring(0, path.Length - value.Length - 1);
        }

        /// <summary>
        /// Works like CreateKey but leaves the handle open in hKey and reports the split root and
        /// subkey. This seeds the cache used by the WriteBinary overloads that take ref handle
        /// arguments; the caller must close hKey.
        /// </summary>
        public static bool CreateKey(string fullKey,
            out RootKey lastRootKey, out string lastSubKey, ref UIntPtr hKey, bool access32BitRegistry)
        {
            RootKey rootKey;
            string subKey;
            SplitKey(fullKey, out rootKey, out subKey);
            lastRootKey = rootKey;
            lastSubKey = subKey;
            return RegCreateKey(rootKey, subKey, ref hKey, access32BitRegistry) == ERROR_NONE;
        }

        /// <summary>
        /// Splits the path and forwards the cache arguments unchanged.
        /// </summary>
        public static bool WriteBinary(string fullKey, string value, RegistryValueType registryValueType, ref byte[] data,
            ref RootKey lastRootKey, ref string lastSubKey, ref UIntPtr hKey)
        {
            RootKey rootKey;
            string subKey;
            SplitKey(fullKey, out rootKey, out subKey);
            return WriteBinary(rootKey, subKey, value, registryValueType, ref data, ref lastRootKey, ref lastSubKey, ref hKey);
        }

        /// <summary>
        /// Writes through a handle kept between calls. When root and subkey match the last ones,
        /// the cached hKey is used without reopening, so three values under one key need only one
        /// open. Otherwise, or when that write fails, the old handle is closed, and the key is
        /// opened or created and recorded as the last key. The handle stays open on return for the
        /// caller to close.
        /// </summary>
        public static bool WriteBinary(RootKey rootKey, string subKey, string value, RegistryValueType registryValueType, ref byte[] data,
            ref RootKey lastRootKey, ref string lastSubKey, ref UIntPtr hKey, bool access32BitRegistry = false)
        {
            UInt32 dwType = (byte)registryValueType;
            if (rootKey == lastRootKey && subKey == lastSubKey)
            {
                int dataSize = data == null ? 0 : data.Length;
                if (RegSetValueEx(hKey, value, 0, dwType, data, dataSize) == ERROR_NONE)
                {
                    return true;
                }
            }

            // The closed handle value is reset here, so a failed open or create leaves no handle
            // behind.
            if (hKey != UIntPtr.Zero)
            {
                RegCloseKey(hKey);
                hKey = UIntPtr.Zero;
            }
            {
                {
                    int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_ALL_ACCESS : KEY_ALL_ACCESS;
                    if (RegOpenKeyEx(
                        rootKey,
                        subKey,
                        0,
                        openKeyType,
                        ref hKey) == ERROR_NONE)
                    {
                        lastRootKey = rootKey;
                        lastSubKey = subKey;
                        int dataSize = data == null ? 0 : data.Length;
                        if (RegSetValueEx(hKey, value, 0, dwType, data, dataSize) == ERROR_NONE)
                        {
                            return true;
                        }
                    }
                    else // key not found, create it
                    {
                        if (RegCreateKey(rootKey, subKey, ref hKey, access32BitRegistry) == ERROR_NONE)
                        {
                            lastRootKey = rootKey;
                            lastSubKey = subKey;
                            int dataSize = data == null ? 0 : data.Length;
                            if (RegSetValueEx(hKey, value, 0, dwType, data, dataSize) == ERROR_NONE)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates or opens subKey with full access, no class and default security, and returns the
        /// raw status code. The disposition is discarded.
        /// </summary>
        private static int RegCreateKey(RootKey hKey, string subKey, ref UIntPtr phkResult, bool access32BitRegistry)
        {
            int lpdwDisposition;
            int openKeyType = access32BitRegistry ? KEY_WOW64_32KEY | KEY_ALL_ACCESS : KEY_ALL_ACCESS;
            return RegCreateKeyEx(hKey, subKey, 0, null, 0, openKeyType, IntPtr.Zero, ref phkResult, out lpdwDisposition);
        }
    }
}
