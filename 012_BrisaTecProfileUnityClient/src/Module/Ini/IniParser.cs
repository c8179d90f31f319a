/*
 * Reads and writes INI files through the Win32 private-profile functions. Read returns a single
 * value, ReadSection returns a whole section as "key=value" strings, and the delete methods pass
 * nulls to Write so the API removes keys or sections.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Module.Ini
{
    internal class IniParser : IIniParser
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string Default, StringBuilder retVal, int size, string filePath);

        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, EntryPoint = "GetPrivateProfileSection")]
        [System.Runtime.Versioning.ResourceExposure(System.Runtime.Versioning.ResourceScope.None)]
        static extern uint GetPrivateProfileSection(string lpAppName, IntPtr lpszReturnBuffer, uint nSize, string lpFileName);

        public string Read(string filePath, string key, string section = null)
        {
            // Values longer than the 254 characters that fit before the terminator are truncated.
            // A missing key yields "" because of the empty default.
            StringBuilder output = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", output, 255, filePath);
            return output.ToString();
        }

        public string[] ReadSection(string filePath, string section)
        {
            string[] names;
            // The size is in characters, and the buffer is allocated as that many characters.
            uint MAX_BUFFER = 32767;
            // The buffer is allocated in bytes, so the character count is multiplied by the
            // platform character size, which matches the Auto charset of the import.
            IntPtr pReturnedString = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)MAX_BUFFER * System.Runtime.InteropServices.Marshal.SystemDefaultCharSize);
            // The return value counts characters, not including the final null. A missing or empty
            // section returns 0, and the method then frees the buffer and returns null.
            uint bytesReturned = GetPrivateProfileSection(section, pReturnedString, MAX_BUFFER, filePath);
            if (bytesReturned == 0)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pReturnedString);
                return null;
            }
            string local = System.Runtime.InteropServices.Marshal.PtrToStringAuto(pReturnedString, (int)bytesReturned);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pReturnedString);
            // The section arrives as "a=1\0b=2\0". Dropping the trailing null and splitting gives
            // ["a=1","b=2"], which are full lines rather than names alone.
            names = local.Substring(0, local.Length - 1).Split('\0');
            return names;
        }
        public void Write(string filePath, string key, string value, string section = null)
        {
            WritePrivateProfileString(section, key, value, filePath);
        }
        public void DeleteKey(string filePath, string key, string section = null)
        {
            // A null value makes WritePrivateProfileString remove the key.
            Write(filePath, key, null, section);
        }
        public void DeleteSection(string filePath, string section = null)
        {
            // A null key makes WritePrivateProfileString remove the whole section.
            Write(filePath, null, null, section);
        }
        public bool KeyExists(string filePath, string key, string section = null)
        {
            // A key that is present but has an empty value also counts as missing.
            return Read(filePath, key, section).Length > 0;
        }
    }
}
