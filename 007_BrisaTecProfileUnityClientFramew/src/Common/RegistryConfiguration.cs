/*
 * Holds the settings read from the machine-wide (Hklm) and per-user (Hkcu) registry locations and
 * applies the precedence rules between them.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    using System;

    public class RegistryConfiguration
    {
        public bool? HklmEnabled { get; set; }
        public bool HklmElevation { get; set; }
        public string HklmIniPath { get; set; }
        public string HklmUserIniPath { get; set; }
        public bool HklmSilent { get; set; }
        public string HklmLicensePath { get; set; }
        public string HklmLicensePathOverride { get; set; }
        public string HklmProfileDiskConfigNodesXmlPath { get; set; }
        public string HklmAlsoInit { get; set; }
        public string HklmUserInit { get; set; }

        public string HkcuIniPath { get; set; }
        public bool? HkcuEnabled { get; set; }
        public bool HkcuSilent { get; set; }
        public string HkcuLicensePath { get; set; }
        public string HkcuLicensePathOverride { get; set; }
        public bool HkcuLRTSDisabled { get; set; }
        public string HkcuAlsoInit { get; set; }
        public string HkcuUserInit { get; set; }

        public bool IsEnabled()
        {
            // A present HKLM value wins even when it is false, so HklmEnabled=false with
            // HkcuEnabled=true gives false. HKCU is consulted only when HKLM is null, and when
            // both are absent the result is disabled.
            return HklmEnabled ?? HkcuEnabled ?? false;
        }

        public string GetFailoverUserIniPath()
        {
            // A null or empty HKLM user INI path falls back to the HKCU INIPath.
            return String.IsNullOrEmpty(HklmUserIniPath)
                ? HkcuIniPath
                : HklmUserIniPath;
        }

        /// <summary>
        /// This static overload applies the same rule to raw strings, for callers that have no
        /// RegistryConfiguration instance.
        /// </summary>
        public static string GetFailoverUserIniPath(string hklmUserIniPath, string hkcuIniPath)
        {
            return String.IsNullOrEmpty(hklmUserIniPath)
                ? hkcuIniPath
                : hklmUserIniPath;
        }
    }
}
