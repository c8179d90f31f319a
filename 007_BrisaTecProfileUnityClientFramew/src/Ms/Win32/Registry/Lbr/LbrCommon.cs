/*
 * Static helpers for the registry backup code: SplitKeyValue cuts a full path into a key and its
 * trailing value name, SplitKey resolves a textual root such as HKEY_LOCAL_MACHINE into the
 * RootKey enum plus the remaining subkey, and ListRegistryValue renders one value as a
 * tab-separated text fragment. The split helpers serve callers that name keys and values as text,
 * and the listing helper is called once per value by a caller that writes the line break itself.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    public static class LbrCommon
    {
        public static void SplitKeyValue(string fullKeyAndValue, out string fullKey, out string value)
        {
            // The last backslash-separated segment is the value name. Example:
            // HKEY_CURRENT_USER\Software\App\Color gives value Color and key
            // HKEY_CURRENT_USER\Software\App, with the extra -1 dropping the separator. With no
            // backslash at all, the length becomes -1 and Substring throws.
            var splitted = fullKeyAndValue.Split('\\');
            value = splitted[splitted.Length - 1];
            fullKey = fullKeyAndValue.Substring(0, (fullKeyAndValue.Length - value.Length) - 1);
        }

        public static void SplitKey(string fullKey, out RootKey rootKey, out string subKey)
        {
            if (string.IsNullOrEmpty(fullKey))
            {
                throw new Exception("null or empty fully key");
            }

            // 0 marks "no root matched" for the check below. The prefix tests ignore case, so
            // lower-case input is accepted.
            rootKey = 0;

            if (fullKey.StartsWith(RootKey.HKEY_CURRENT_USER.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = RootKey.HKEY_CURRENT_USER;
            }
            else if (fullKey.StartsWith(RootKey.HKEY_LOCAL_MACHINE.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = RootKey.HKEY_LOCAL_MACHINE;
            }
            else if (fullKey.StartsWith(RootKey.HKEY_USERS.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = RootKey.HKEY_USERS;
            }
            else if (fullKey.StartsWith(RootKey.HKEY_CLASSES_ROOT.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = RootKey.HKEY_CLASSES_ROOT;
            }
            else if (fullKey.StartsWith(RootKey.HKEY_CURRENT_CONFIG.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = RootKey.HKEY_CURRENT_CONFIG;
            }
            else if (fullKey.StartsWith(RootKey.HKEY_DYN_DATA.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = RootKey.HKEY_DYN_DATA;
            }
            else if (fullKey.StartsWith(RootKey.HKEY_PERFORMANCE_DATA.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = RootKey.HKEY_PERFORMANCE_DATA;
            }

            if (rootKey == 0)
            {
                throw new Exception("unknown root for " + fullKey);
            }

            // The root is stripped using the length of its canonical name plus the separator, not
            // the input text, which works because the match above differs only in case. Example:
            // HKEY_LOCAL_MACHINE\Software yields subkey Software, while a bare HKEY_LOCAL_MACHINE
            // or HKEY_LOCAL_MACHINE\ yields an empty subkey.
            var toRemove = rootKey + "\\";

            if (fullKey.Length <= toRemove.Length)
            {
                subKey = "";
                return;
            }

            subKey = fullKey.Substring(toRemove.Length);
        }

        /// <summary>
        /// Writes tab, name, tab, type name, tab, then the data, with no line break. Custom types
        /// also show their raw numeric type in hex, so 20 prints as 14. DWORD and QWORD values need
        /// at least 4 and 8 bytes, or BitConverter throws.
        /// </summary>
        public static void ListRegistryValue(string name, ref byte[] value, RegistryValueType type, uint typeAsUInt, bool abbreviate, StreamWriter outStreamWriter)
        {
            outStreamWriter.Write("\t");
            outStreamWriter.Write(name);
            outStreamWriter.Write("\t");
            if (type == RegistryValueType.RegCustom)
            {
                outStreamWriter.Write(type.ToString());
                outStreamWriter.Write(" ");
                outStreamWriter.Write("{0:X2} ", typeAsUInt);
            }
            else
            {
                outStreamWriter.Write(type.ToString());
            }

            outStreamWriter.Write("\t");

            switch (type)
            {
                case RegistryValueType.RegNone:
                case RegistryValueType.RegSz:
                case RegistryValueType.RegExpandSz:
                    // String types are decoded as UTF-16, embedded nulls are removed and
                    // surrounding whitespace is trimmed.
                    outStreamWriter.Write(Encoding.Unicode.GetString(value).Replace("\0", "").Trim());
                    break;
                case RegistryValueType.RegBinary:
                case RegistryValueType.RegCustom:
                    // When abbreviating, only the first 10 bytes are printed as hex pairs.
                    if (abbreviate)
                    {
                        for (var i = 0; i < value.Length; i++)
                        {
                            if (i >= 10)
                            {
                                break;
                            }

                            outStreamWriter.Write("{0:X2} ", value[i]);
                        }

                    }
                    else
                    {
                        foreach (var b in value)
                        {
                            outStreamWriter.Write("{0:X2} ", b);
                        }
                    }

                    break;
                case RegistryValueType.RegDword:
                    outStreamWriter.Write(BitConverter.ToUInt32(value, 0).ToString(CultureInfo.InvariantCulture));
                    break;
                case RegistryValueType.RegDwordBigEndian:
                    // Reverses the passed array in place before reading it little-endian, so the
                    // caller's buffer stays byte-reversed after this call.
                    Array.Reverse(value);
                    outStreamWriter.Write(BitConverter.ToUInt32(value, 0).ToString(CultureInfo.InvariantCulture));
                    break;
                case RegistryValueType.RegMultiSz:
                    // Each null separator becomes a space and trailing ones are trimmed, so the
                    // strings a and b print as "a b".
                    outStreamWriter.Write(Encoding.Unicode.GetString(value).Replace("\0", " ").Trim());
                    break;
                case RegistryValueType.RegLink:
                case RegistryValueType.RegResourceList:
                case RegistryValueType.RegFullResourceDescriptor:
                case RegistryValueType.RegResourceRequirementsList:
                    outStreamWriter.Write(Encoding.Unicode.GetString(value).Replace("\0", "").Trim());
                    break;
                case RegistryValueType.RegQwordLittleEndian:
                    outStreamWriter.Write(BitConverter.ToUInt64(value, 0).ToString(CultureInfo.InvariantCulture));
                    break;
                default:
                    throw new Exception("unexpected registryValueType " + type);
            }
        }
    }
}
