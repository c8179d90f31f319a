/*
 * Reads and writes Windows registry keys through advapi32 calls, producing and consuming LbrV2Key
 * and LbrV2Value lists that carry raw value bytes and numeric types. Reading opens a key for query
 * and enumeration and collects its values with a size-then-data pair of RegEnumValue calls. When
 * recursive, it walks subkeys depth-first, adding each key to the shared result list before its
 * children. Writing and GrantAccess open a key with full access; on access denied they save the
 * key's explicit access rules, grant the current user full control through the managed RegistryKey
 * ACL API, and retry. A finally block then puts the saved rules back before closing the native
 * handle.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    // Mirroring KernelNativeApi Documention
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx

    public static class LbrV2NativeApi
    {
        /// <summary>
        /// Standard full key access: 0x1F0000 | 0x3F gives 0x1F003F, and masking with ~0x00100000
        /// clears the synchronize bit contained in 0x1F0000, leaving 0xF003F.
        /// </summary>
        private const int KEY_ALL_ACCESS = ((0x1F0000 | 0x0001 | 0x0002 | 0x0004 | 0x0008 | 0x0010 | 0x0020) & (~0x00100000));
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_ENUMERATE_SUB_KEYS = 0x0008;

        private const int ERROR_NONE = 0x0;
        private const int ERROR_ACCESS_DENIED = 0x5;
        private const int ERROR_FILE_NOT_FOUND = 0x00000002;

        /// <summary>
        /// Capacity in characters of the name buffers used for key and value enumeration. The
        /// length arguments are reset to it before each call because the API overwrites them with
        /// the actual name length.
        /// </summary>
        private const int MAX_KEY_LENGTH = 255;

        /// <summary>
        /// RootKey is passed directly as the native hKey argument, so its numeric value is what
        /// reaches advapi32.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(RootKey hKey, [MarshalAs(UnmanagedType.LPWStr)] string subKey,
            int options, int samDesired,
            ref UIntPtr phkResult);

        /// <summary>
        /// Overload used for the first enumeration call: with a null data pointer it reports the
        /// value's type and its data size in bytes.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumValue(UIntPtr hKey, int dwIndex, StringBuilder lpValueName,
            ref uint lpcValueName, IntPtr lpReserved,
            ref uint lpType, IntPtr lpData, ref int lpcbData);

        /// <summary>
        /// Overload for the second call, which fills a buffer with the data and passes no type
        /// pointer, so the type read by the first call stays as it was.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumValue(UIntPtr hKey, int dwIndex, StringBuilder lpValueName,
            ref uint lpcValueName, IntPtr lpReserved,
            IntPtr lpType, IntPtr lpData, ref int lpcbData);

        /// <summary>
        /// Class and timestamp outputs are not requested. lpcbName is the buffer size in characters
        /// on input and the name length on output.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumKeyEx(UIntPtr hKey, uint index,
            StringBuilder lpName, ref uint lpcbName, IntPtr reserved, IntPtr lpClass,
            IntPtr lpcbClass, out long lpftLastWriteTime);

        /// <summary>
        /// Opens the key if it exists, otherwise creates it.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegCreateKey(RootKey hKey, [MarshalAs(UnmanagedType.LPWStr)] string subKey,
            ref UIntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegSetValueEx(UIntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName,
            int reserved, uint dwType, byte[] lpData, int cbData);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Writes every value of every key in list order. A key that cannot be opened, unlocked or
        /// created is skipped without notice, and processing moves on to the next one. Because
        /// continue leaves the try block, the finally still runs for skipped keys, so saved rules
        /// are restored and any open handle is closed.
        /// </summary>
        public static void WriteKeys(List<LbrV2Key> data, ILogManager logManager = null)
        {
            foreach (LbrV2Key lbrV2Key in data)
            {
                UIntPtr openKeyResult = UIntPtr.Zero;
                // Non-null only once the original explicit rules have been read; the finally uses
                // that as the signal to restore them.
                List<RegistryAccessRule> registryAccessRules = null;
                try
                {
                    int openKeyError = RegOpenKeyEx(lbrV2Key.RootKey, lbrV2Key.Key, 0, KEY_ALL_ACCESS, ref openKeyResult);
                    if (openKeyError == ERROR_ACCESS_DENIED)
                    {
                        try
                        {
                            // The rules are saved before the full-access step replaces them. If
                            // reading them throws, the catch skips the key before anything has
                            // been changed.
                            registryAccessRules = ListSecurity(GetKeyRegistrySecurity(lbrV2Key.RootKey, lbrV2Key.Key));
                            SetKeyRegistrySecurityFullAccess(lbrV2Key.RootKey, lbrV2Key.Key);
                            // The retry writes into the same handle variable, so a successful
                            // second open is closed by the finally just like a first-try open.
                            if (RegOpenKeyEx(lbrV2Key.RootKey, lbrV2Key.Key, 0, KEY_ALL_ACCESS, ref openKeyResult) != ERROR_NONE)
                            {
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    else if (openKeyError == ERROR_FILE_NOT_FOUND)
                    {
                        // A missing key is created rather than skipped, and the returned handle
                        // receives the values.
                        if (RegCreateKey(lbrV2Key.RootKey, lbrV2Key.Key, ref openKeyResult) != ERROR_NONE)
                        {
                            continue;
                        }
                    }
                    else if (openKeyError != ERROR_NONE)
                    {
                        continue;
                    }
                    foreach (LbrV2Value lbrV2Value in lbrV2Key.Values)
                    {
                        string valueName = lbrV2Value.Name;
                        uint typeAsInt = lbrV2Value.TypeAsInt;
                        byte[] data1 = lbrV2Value.Data;
                        // Null data is written with a size of 0; otherwise the byte count is the
                        // array length, e.g. a 4-byte DWORD gives cbData 4.
                        int cbData = (data1 == null ? 0 : data1.Length);
                        // The full 32-bit TypeAsInt is passed, not the truncated Type enum.
                        RegSetValueEx(openKeyResult, valueName, 0, typeAsInt, data1, cbData);
                    }
                }
                finally
                {
                    // The saved rules are restored before the handle is closed; the already open
                    // handle keeps the access it was opened with. A failure here is swallowed so
                    // the loop continues with the next key.
                    if (registryAccessRules != null)
                    {
                        try
                        {
                            RegistrySecurity registrySecurity = BuildRegistrySecurity(registryAccessRules);
                            SetKeyRegistrySecurity(lbrV2Key.RootKey, lbrV2Key.Key, registrySecurity);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (openKeyResult != UIntPtr.Zero)
                    {
                        RegCloseKey(openKeyResult);
                    }
                }
            }
        }

        /// <summary>
        /// Runs action while the key is held open with full access, granting the current user full
        /// control first if needed. Returns false without calling action when the key is missing or
        /// cannot be opened or unlocked, and true after action returns. An exception from action
        /// propagates, but the finally still restores the saved rules and closes the handle. action
        /// receives no handle, so it must reach the key by its own means.
        /// </summary>
        public static bool GrantAccess(RootKey rootKey, string key, Action action, ILogManager logManager = null)
        {
            UIntPtr openKeyResult = UIntPtr.Zero;
            List<RegistryAccessRule> registryAccessRules = null;
            try
            {
                int openKeyError = RegOpenKeyEx(rootKey, key, 0, KEY_ALL_ACCESS, ref openKeyResult);
                if (logManager != null)
                    logManager.WriteDebug($"LbrV2NativeApi.GrantAccess openKeyResult1 {rootKey} {key} {openKeyError} {new Win32Exception(openKeyError).Message}");
                if (openKeyError == ERROR_ACCESS_DENIED)
                {
                    try
                    {
                        registryAccessRules = ListSecurity(GetKeyRegistrySecurity(rootKey, key));
                        SetKeyRegistrySecurityFullAccess(rootKey, key);
                        int openKeyResult2 = RegOpenKeyEx(rootKey, key, 0, KEY_ALL_ACCESS, ref openKeyResult);
                        if (logManager != null)
                            logManager.WriteDebug($"LbrV2NativeApi.GrantAccess openKeyResult2 {rootKey} {key} {openKeyResult2} {new Win32Exception(openKeyResult2).Message}");
                        if (openKeyResult2 != ERROR_NONE)
                        {
                            if (logManager != null)
                                logManager.WriteDebug("LbrV2NativeApi.GrantAccess openKeyResult2 != ERROR_NONE, done");
                            return false;
                        }
                    }
                    catch (Exception e1)
                    {
                        if (logManager != null)
                            logManager.WriteDebug($"LbrV2NativeApi.GrantAccess e1 {rootKey} {key} {e1.GetType().Name} {e1.Message}");
                        return false;
                    }
                }
                else if (openKeyError == ERROR_FILE_NOT_FOUND)
                {
                    if (logManager != null)
                        logManager.WriteDebug("LbrV2NativeApi.GrantAccess openKeyResult1 == ERROR_FILE_NOT_FOUND, done");
                    return false;
                }
                else if (openKeyError != ERROR_NONE)
                {
                    if (logManager != null)
                        logManager.WriteDebug("LbrV2NativeApi.GrantAccess openKeyResult1 != ERROR_NONE, done");
                    return false;
                }
                // action runs before the finally, so it sees the temporary full-control rule
                // whenever one was applied.
                action();
                return true;
            }
            finally
            {
                // A restore failure is only logged, so the method's return value, or an exception
                // from action, still stands.
                if (registryAccessRules != null)
                {
                    try
                    {
                        RegistrySecurity registrySecurity = BuildRegistrySecurity(registryAccessRules);
                        SetKeyRegistrySecurity(rootKey, key, registrySecurity);
                    }
                    catch (Exception e2)
                    {
                        if (logManager != null)
                            logManager.WriteDebug($"LbrV2NativeApi.GrantAccess e2 {rootKey} {key} {e2.GetType().Name} {e2.Message}");
                    }
                }
                if (openKeyResult != UIntPtr.Zero)
                {
                    RegCloseKey(openKeyResult);
                }
            }
        }

        /// <summary>
        /// Only explicit rules are kept (includeExplicit true, includeInherited false), with
        /// identities expressed as NTAccount names. Inherited rules come from the parent and need
        /// no saving.
        /// </summary>
        private static List<RegistryAccessRule> ListSecurity(RegistrySecurity security)
        {
            return security.GetAccessRules(true, false, typeof(NTAccount)).Cast<RegistryAccessRule>().ToList();
        }

        internal static RegistrySecurity GetKeyRegistrySecurity(RootKey rootKey, string key)
        {
            // ReadPermissions and ChangePermissions are the rights needed to read and replace the key's access control.
            // A null result means the key is missing or cannot be opened.
            using (RegistryKey registryKey = GetHive(rootKey).OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ChangePermissions | RegistryRights.ReadPermissions))
            {
                if (registryKey == null) throw new Exception("registryKey is null");
                return registryKey.GetAccessControl();
            }
        }

        /// <summary>
        /// Builds a fresh security object holding just the saved rules. Writing it back replaces
        /// the temporary full-control rule with the originals.
        /// </summary>
        internal static RegistrySecurity BuildRegistrySecurity(List<RegistryAccessRule> registryAccessRules)
        {
            var value = new RegistrySecurity();
            registryAccessRules.ForEach(value.AddAccessRule);
            return value;
        }

        /// <summary>
        /// Replaces the key's access rules with a single allow rule giving the current user
        /// FullControl, inherited by subkeys through ContainerInherit. The user is resolved from
        /// the current identity's SID to an account name. Any step yielding null throws, and the
        /// callers catch that and treat it as failure.
        /// </summary>
        internal static void SetKeyRegistrySecurityFullAccess(RootKey rootKey, string key)
        {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            if (windowsIdentity == null) throw new Exception("windowsIdentity is null");
            SecurityIdentifier securityIdentifier = windowsIdentity.User;
            if (securityIdentifier == null) throw new Exception("securityIdentifier is null");
            NTAccount account = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;
            if (account == null) throw new Exception("account is null");
            string envAccount = account.ToString();
            RegistrySecurity security = new RegistrySecurity();
            RegistryAccessRule rule = new RegistryAccessRule(envAccount, RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
            security.AddAccessRule(rule);
            SetKeyRegistrySecurity(rootKey, key, security);
        }

        internal static void SetKeyRegistrySecurity(RootKey rootKey, string key, RegistrySecurity registrySecurity)
        {
            // Only ChangePermissions is requested, the right SetAccessControl needs; a missing or
            // unopenable key throws.
            using (RegistryKey registryKey = GetHive(rootKey).OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ChangePermissions))
            {
                if (registryKey == null) throw new Exception("registryKey is null");
                registryKey.SetAccessControl(registrySecurity);
            }
        }

        /// <summary>
        /// Maps the RootKey enum to the matching .NET base key; any other value throws
        /// ArgumentException.
        /// </summary>
        private static RegistryKey GetHive(RootKey rootKey)
        {
            RegistryKey result;
            if (rootKey == RootKey.HKEY_CLASSES_ROOT) result = Microsoft.Win32.Registry.ClassesRoot;
            else if (rootKey == RootKey.HKEY_CURRENT_USER) result = Microsoft.Win32.Registry.CurrentUser;
            else if (rootKey == RootKey.HKEY_LOCAL_MACHINE) result = Microsoft.Win32.Registry.LocalMachine;
            else if (rootKey == RootKey.HKEY_USERS) result = Microsoft.Win32.Registry.Users;
            else if (rootKey == RootKey.HKEY_CURRENT_CONFIG) result = Microsoft.Win32.Registry.CurrentConfig;
            else throw new ArgumentException("Unexpected LbrV2NativeApi.GetHive rootKey = " + rootKey);
            return result;
        }

        /// <summary>
        /// Returns the key holding only the value whose name matches value, ignoring case. Returns
        /// null if the key cannot be opened, reads nothing, or has no such value. Only that key's
        /// own values are read, not its subkeys.
        /// </summary>
        public static LbrV2Key ReadValue(string fullKey, string value)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                RootKey rootKey;
                string key;
                LbrCommon.SplitKey(fullKey, out rootKey, out key);
                // Read-only rights (query values plus enumerate subkeys) are enough here, so no
                // permission change is attempted.
                int openKeyResult = RegOpenKeyEx(rootKey, key, 0, KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS, ref hKey);
                if (openKeyResult != ERROR_NONE)
                {
                    return null;
                }
                List<LbrV2Key> results = new List<LbrV2Key>();
                ReadKeys(rootKey, key, results, false, ref hKey);
                LbrV2Key lbrV2Key = results.FirstOrDefault();
                if (lbrV2Key == null)
                {
                    return null;
                }
                // The match is case-insensitive, e.g. value "Path" keeps an entry named "PATH".
                lbrV2Key.Values.RemoveAll(delegate(LbrV2Value x) { return !string.Equals(x.Name, value, StringComparison.InvariantCultureIgnoreCase); });
                if (lbrV2Key.Values.Count == 0)
                {
                    return null;
                }
                return lbrV2Key;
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
        /// Appends the key at fullKey, and with recusive its whole subtree, to results without
        /// clearing the list. An unopenable key adds nothing.
        /// </summary>
        public static void ReadKeys(string fullKey, List<LbrV2Key> results, bool recusive)
        {
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                RootKey rootKey;
                string key;
                LbrCommon.SplitKey(fullKey, out rootKey, out key);
                int openKeyResult = RegOpenKeyEx(rootKey, key, 0, KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS, ref hKey);
                if (openKeyResult != ERROR_NONE)
                {
                    return;
                }
                ReadKeys(rootKey, key, results, recusive, ref hKey);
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
        /// The caller owns hKey and closes it. The key is added before its values are read and
        /// before descending, so results list parents ahead of their children in depth-first order.
        /// </summary>
        private static void ReadKeys(RootKey rootKey, string key, List<LbrV2Key> results, bool recusive, ref UIntPtr hKey)
        {
            LbrV2Key lbrV2Key = new LbrV2Key();
            // FullKey uses the enum name, e.g. HKEY_CURRENT_USER with "Software\App" gives
            // "HKEY_CURRENT_USER\Software\App".
            lbrV2Key.FullKey = rootKey + @"\" + key;
            lbrV2Key.RootKey = rootKey;
            lbrV2Key.Key = key;
            lbrV2Key.Values = new List<LbrV2Value>();
            results.Add(lbrV2Key);

            ReadValues(ref hKey, lbrV2Key.Values);

            if (!recusive) return;

            int result;
            uint index = 0;
            StringBuilder stringBuilder = new StringBuilder(MAX_KEY_LENGTH);
            do
            {
                uint valueNameLength = MAX_KEY_LENGTH;
                long filetime;
                result = RegEnumKeyEx(hKey, index, stringBuilder, ref valueNameLength, IntPtr.Zero, IntPtr.Zero,
                    IntPtr.Zero, out filetime);
                // Enumeration stops at the first non-success result, which includes the
                // end-of-list code. A subkey that exists but fails to open is skipped while
                // enumeration continues.
                if (result == ERROR_NONE)
                {
                    UIntPtr open2 = UIntPtr.Zero;
                    try
                    {
                        // Builds the child path relative to the root: "Software" plus "App" gives
                        // "Software\App", a trailing backslash is not doubled, and an empty parent
                        // yields just the child name.
                        string fullsubkey = !string.IsNullOrEmpty(key)
                            ? !key.EndsWith(@"\") ? key + @"\" + stringBuilder : key + stringBuilder
                            : stringBuilder.ToString();
                        // The child is opened from the root with its full path, not relative to
                        // hKey. Its handle is closed in the finally after the recursive call
                        // returns.
                        if (RegOpenKeyEx(rootKey, fullsubkey, 0, KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS, ref open2) ==
                            ERROR_NONE)
                        {
                            ReadKeys(rootKey, fullsubkey, results, true, ref open2);
                        }
                    }
                    finally
                    {
                        if (open2 != UIntPtr.Zero)
                        {
                            RegCloseKey(open2);
                        }
                    }
                }
                index++;
            } while (result == ERROR_NONE);
        }

        /// <summary>
        /// Reads each value in two passes per index: the first call gets the type and data size,
        /// and the second copies the data through unmanaged memory into a managed array.
        /// </summary>
        private static void ReadValues(ref UIntPtr hKey, List<LbrV2Value> results)
        {
            StringBuilder valueName = new StringBuilder(MAX_KEY_LENGTH);
            uint valueType = 0;
            int retValue;
            int index = 0;
            do
            {
                uint valueNameLength = MAX_KEY_LENGTH;
                int valueLength = 0;
                retValue = RegEnumValue(hKey, index, valueName, ref valueNameLength, IntPtr.Zero, ref valueType,
                    IntPtr.Zero, ref valueLength);
                // continue in a do-while jumps to the condition, which is false here, so any
                // failed first call, including the end-of-list code, ends enumeration.
                if (retValue != ERROR_NONE)
                {
                    index++;
                    continue;
                }
                // Zero-length data skips the second call. retValue is still success from the first
                // call, so the value is stored with an empty array.
                byte[] valueBytes = new byte[valueLength];
                if (valueBytes.Length > 0)
                {
                    IntPtr pointer = Marshal.AllocHGlobal(valueLength);
                    try
                    {
                        // Reset because the first call overwrote it with the name length.
                        valueNameLength = MAX_KEY_LENGTH;
                        retValue = RegEnumValue(hKey, index, valueName, ref valueNameLength, IntPtr.Zero, IntPtr.Zero,
                            pointer, ref valueLength);
                        Marshal.Copy(pointer, valueBytes, 0, valueBytes.Length);
                    }
                    finally
                    {
                        if (pointer != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(pointer);
                        }
                    }
                }
                // Only a value whose data read also succeeded is stored; a failure ends the loop.
                if (retValue == ERROR_NONE)
                {
                    LbrV2Value lbrV2Value = new LbrV2Value();
                    lbrV2Value.TypeAsInt = valueType;
                    // Type keeps only the low byte of the native type, e.g. 4 stays 4, while
                    // TypeAsInt keeps the full number that WriteKeys passes back.
                    lbrV2Value.Type = (RegistryValueType) (byte) valueType;
                    lbrV2Value.Name = valueName.ToString();
                    lbrV2Value.Data = valueBytes;
                    results.Add(lbrV2Value);
                }
                index++;
            } while (retValue == ERROR_NONE);
        }
    }

    /// <summary>
    /// Plain holder of settable properties with no behaviour of its own.
    /// </summary>
    public class LbrV1KeyValue
    {
        public RegistryValueType RegistryValueType { get; set; }
        
        public bool IsKey { get; set; }
        
        public string KeyName { get; set; }
        public string ValueName { get; set; }
        public byte[] Value { get; set; }
    }

}
