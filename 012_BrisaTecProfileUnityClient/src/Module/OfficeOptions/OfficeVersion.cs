/*
 * Works out the installed Office major version and returns it as a string such as "16.0". It finds
 * each application's executable through the App Paths registry entries and reads that file's major
 * version. GetComponentPath looks in HKEY_CURRENT_USER first and falls back to HKEY_LOCAL_MACHINE.
 * GetMajorVersion turns a missing or unreadable file into 0, which GetOfficeVersion filters out.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module.OfficeOptions
{
    public static class OfficeVersion
    {
        private const string RegKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        public static string GetOfficeVersion()
        {
            var wordPath = GetComponentPath(OfficeComponent.Word);
            var excelPath = GetComponentPath(OfficeComponent.Excel);
            var powerPointPath = GetComponentPath(OfficeComponent.PowerPoint);
            var outlookPath = GetComponentPath(OfficeComponent.Outlook);

            var majorVersions = new List<int>
            {
                GetMajorVersion(wordPath),
                GetMajorVersion(excelPath),
                GetMajorVersion(outlookPath)
            };

            // Candidates are checked in the order Word, Excel, Outlook, and Distinct keeps that
            // order, so the first non-zero version wins. Example: Word 0, Excel 16, Outlook 16
            // gives "16.0". If all are zero, FirstOrDefault gives 0 and the result is "0.0".
            var officeVersion = majorVersions.Where(v => v != 0).Distinct().FirstOrDefault();
            return officeVersion + ".0";
        }

        private static int GetMajorVersion(string _path)
        {
            var result = 0;

            // A path that is empty or points to no file gives 0. Exceptions thrown while reading
            // the version info are swallowed and also give 0.
            if (File.Exists(_path))
                try
                {
                    result = FileVersionInfo.GetVersionInfo(_path).FileMajorPart;
                }
                catch
                {
                }

            return result;
        }

        private static string GetComponentPath(OfficeComponent _component)
        {
            var result = string.Empty;
            var fileName = string.Empty;

            switch (_component)
            {
                case OfficeComponent.Word:
                    fileName = @"winword.exe";
                    break;
                case OfficeComponent.Excel:
                    fileName = @"excel.exe";
                    break;
                case OfficeComponent.PowerPoint:
                    fileName = @"powerpnt.exe";
                    break;
                case OfficeComponent.Outlook:
                    fileName = @"outlook.exe";
                    break;
            }

            // The default value of the App Paths subkey holds the executable path. If that value
            // is absent, GetValue returns null and ToString throws. The catch then leaves the
            // result empty, which triggers the HKEY_LOCAL_MACHINE lookup.
            RegistryKey key = Registry.CurrentUser;
            try
            {
                key = key.OpenSubKey(RegKey + "\\" + fileName);
                if (key != null)
                    result = key.GetValue(string.Empty).ToString();
            }
            catch
            {
            }

            key = Registry.LocalMachine;
            if (string.IsNullOrEmpty(result))
                try
                {
                    key = key.OpenSubKey(RegKey + "\\" + fileName);
                    if (key != null)
                        result = key.GetValue(string.Empty).ToString();
                }
                catch
                {
                }

            if (key != null) key.Close();

            return result;
        }

        public enum OfficeComponent
        {
            Word,
            Excel,
            PowerPoint,
            Outlook
        }
    }
}
