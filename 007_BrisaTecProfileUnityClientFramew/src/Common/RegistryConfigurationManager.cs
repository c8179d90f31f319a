/*
 * Reads the settings from the registry and turns them into a RegistryConfiguration. Machine values
 * come from HKEY_LOCAL_MACHINE. Per-user values come from HKEY_CURRENT_USER, or from the
 * HKEY_USERS hive of a SID when one is passed, which lets another user's settings be read. Each
 * lookup tries the plain key first and reads the Wow6432Node key only when that returns null. Raw
 * values are written to the debug log and then normalised: flags become bools, strings default to
 * empty, and the two Enabled values keep null to mark absence.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    using System;
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
    using RegistryView = Microsoft.Win32.RegistryView;

    public class RegistryConfigurationManager : IRegistryConfigurationManager
    {
        private readonly IRegistryManager _registryManager;
        private readonly ILogManager _logManager;

        public RegistryConfigurationManager(ILogManager logManager, IRegistryManager registryManager)
        {
            this._logManager = logManager;
            this._registryManager = registryManager;
        }

        public RegistryConfiguration GetRegistryConfiguration(string userSid = null)
        {
            string hkcuKey = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity";
            string hkcuWow6432NodeKey = @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity";

            // A null or empty SID keeps the HKEY_CURRENT_USER paths. Otherwise both per-user paths
            // are rebuilt under HKEY_USERS\<sid>\SOFTWARE, with the SID inserted as given.
            if (!String.IsNullOrEmpty(userSid))
            {
                hkcuKey = $"HKEY_USERS\\{userSid}\\SOFTWARE\\Renvetor Labs\\ProfileUnity";
                hkcuWow6432NodeKey = $"HKEY_USERS\\{userSid}\\SOFTWARE\\Wow6432Node\\Renvetor Labs\\ProfileUnity";
            }

            // HKLM values

            Func<string, object> hklmGetValue = valueName => this._registryManager.GetValue(
                @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                valueName, RegistryView.Default)
            ?? this._registryManager.GetValue(
                @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                valueName, RegistryView.Default);

            // This is the same lookup for the per-user keys. It captures hkcuKey and
            // hkcuWow6432NodeKey after the SID check above, so the chosen hive is the one read. A
            // value found under the first key hides any value under Wow6432Node; only a missing
            // (null) value triggers the second read.
            Func<string, object> hkcuGetValue = valueName => this._registryManager.GetValue(
                hkcuKey,
                valueName, RegistryView.Default) 
            ?? this._registryManager.GetValue(
                hkcuWow6432NodeKey,
                valueName, RegistryView.Default);

            // Each name costs one or two registry reads through hklmGetValue, which consults the
            // Wow6432Node key only when the plain HKLM key yields null.
            object hklmEnabled_raw = hklmGetValue("Enabled");
            object hklmElevation_raw = hklmGetValue("Elevation");
            object hklmIniPath_raw = hklmGetValue("INIPath");
            object hklmUserIniPath_raw = hklmGetValue("UserINIPath");
            object hklmLicensePath_raw = hklmGetValue("LicensePath");
            object hklmSilent_raw = hklmGetValue("Silent");
            object hklmLicensePathOverride_raw = hklmGetValue("LicensePathOverride");
            object hklmProfileDiskConfigNodesXmlPath_raw = hklmGetValue("ProfileDiskConfigNodesXmlPath");
            object hklmAlsoInit_raw = hklmGetValue("AlsoInit");
            object hklmUserInit_raw = hklmGetValue("UserInit");

            // HKCU values

            object hkcuIniPath_raw = hkcuGetValue("INIPath");
            // HKCU has no Elevation, UserINIPath or ProfileDiskConfigNodesXmlPath lookup, so those
            // properties exist only on the HKLM side, while LRTSDisabled is read only here.
            object hkcuEnabled_raw = hkcuGetValue("Enabled");
            object hkcuSilent_raw = hkcuGetValue("Silent");
            object hkcuLicensePath_raw = hkcuGetValue("LicensePath");
            object hkcuLicensePathOverride_raw = hkcuGetValue("LicensePathOverride");
            object hkcuLRTSDisabled_raw = hkcuGetValue("LRTSDisabled");
            object hkcuAlsoInit_raw = hkcuGetValue("AlsoInit");
            object hkcuUserInit_raw = hkcuGetValue("UserInit");

            // Values are logged raw, before conversion. A missing value interpolates as an empty
            // entry and a stored value as its ToString text, which makes an absent setting
            // distinguishable from one set to 0.
            this._logManager.WriteDebug($"hklmEnabled                       : {hklmEnabled_raw}");
            this._logManager.WriteDebug($"hklmElevation                     : {hklmElevation_raw}");
            this._logManager.WriteDebug($"hklmIniPath                       : {hklmIniPath_raw}");
            this._logManager.WriteDebug($"hklmUserIniPath                   : {hklmUserIniPath_raw}");
            this._logManager.WriteDebug($"hklmSilent                        : {hklmSilent_raw}");
            this._logManager.WriteDebug($"hklmLicensePath                   : {hklmLicensePath_raw}");
            this._logManager.WriteDebug($"hklmLicensePathOverride           : {hklmLicensePathOverride_raw}");
            this._logManager.WriteDebug($"hklmProfileDiskConfigNodesXmlPath : {hklmProfileDiskConfigNodesXmlPath_raw}");
            this._logManager.WriteDebug($"hklmAlsoInit                      : {hklmAlsoInit_raw}");
            this._logManager.WriteDebug($"hklmUserInit                      : {hklmUserInit_raw}");

            this._logManager.WriteDebug($"hkcuIniPath                       : {hkcuIniPath_raw}");
            this._logManager.WriteDebug($"hkcuEnabled                       : {hkcuEnabled_raw}");
            this._logManager.WriteDebug($"hkcuSilent                        : {hkcuSilent_raw}");
            this._logManager.WriteDebug($"hkcuLicensePath                   : {hkcuLicensePath_raw}");
            this._logManager.WriteDebug($"hkcuLicensePathOverride           : {hkcuLicensePathOverride_raw}");
            this._logManager.WriteDebug($"hkcuLRTSDisabled                  : {hkcuLRTSDisabled_raw}");
            this._logManager.WriteDebug($"hkcuAlsoInit                      : {hkcuAlsoInit_raw}");
            this._logManager.WriteDebug($"hkcuUserInit                      : {hkcuUserInit_raw}");

            // Enabled keeps three states. An absent value gives null, so
            // RegistryConfiguration.IsEnabled can fall through to the other hive. A present value
            // is true only when its text is exactly "1"; 0, 2 or "true" all give false.
            bool? hklmEnabled = hklmEnabled_raw == null
                ? (bool?)null
                : hklmEnabled_raw.ToString() == "1";

            // Plain flags collapse absence into false, so an unset Elevation and one set to 0 look
            // the same to callers.
            bool hklmElevation = hklmElevation_raw != null
                && hklmElevation_raw.ToString() == "1";

            // Missing string values become empty strings rather than null, which is what
            // GetFailoverUserIniPath tests with IsNullOrEmpty.
            string hklmIniPath = hklmIniPath_raw == null
                ? ""
                : hklmIniPath_raw.ToString();

            string hklmUserIniPath = hklmUserIniPath_raw == null
                ? ""
                : hklmUserIniPath_raw.ToString();

            bool hklmSilent = hklmSilent_raw != null
                && hklmSilent_raw.ToString() == "1";

            string hklmLicensePath = hklmLicensePath_raw == null
                ? ""
                : hklmLicensePath_raw.ToString();

            string hklmLicensePathOverride = hklmLicensePathOverride_raw == null
                ? ""
                : hklmLicensePathOverride_raw.ToString();

            string hklmProfileDiskConfigNodesXmlPath = hklmProfileDiskConfigNodesXmlPath_raw == null
                ? ""
                : hklmProfileDiskConfigNodesXmlPath_raw.ToString();

            string hklmAlsoInit = hklmAlsoInit_raw == null
                ? ""
                : hklmAlsoInit_raw.ToString();

            string hklmUserInit = hklmUserInit_raw == null
                ? ""
                : hklmUserInit_raw.ToString();

            string hkcuIniPath = hkcuIniPath_raw == null
                ? ""
                : hkcuIniPath_raw.ToString();

            // This uses the same three-state conversion as hklmEnabled; the pair feeds IsEnabled,
            // where HKLM takes precedence.
            bool? hkcuEnabled = hkcuEnabled_raw == null
                ? (bool?)null
                : hkcuEnabled_raw.ToString() == "1";

            bool hkcuSilent = hkcuSilent_raw != null
                && hkcuSilent_raw.ToString() == "1";

            string hkcuLicensePath = hkcuLicensePath_raw == null
                ? ""
                : hkcuLicensePath_raw.ToString();

            string hkcuLicensePathOverride = hkcuLicensePathOverride_raw == null
                ? ""
                : hkcuLicensePathOverride_raw.ToString();

            // LRTSDisabled follows the same "1"-only rule as the other flags.
            bool hkcuLRTSDisabled = hkcuLRTSDisabled_raw != null
                && hkcuLRTSDisabled_raw.ToString() == "1";

            string hkcuAlsoInit = hkcuAlsoInit_raw == null
                ? ""
                : hkcuAlsoInit_raw.ToString();

            string hkcuUserInit = hkcuUserInit_raw == null
                ? ""
                : hkcuUserInit_raw.ToString();

            // Each call builds a new object and caches no registry values, so repeated calls
            // re-read the registry.
            return new RegistryConfiguration
            {
                HklmEnabled = hklmEnabled,
                HklmElevation = hklmElevation,
                HklmIniPath = hklmIniPath,
                HklmUserIniPath = hklmUserIniPath,
                HklmSilent = hklmSilent,
                HklmLicensePath = hklmLicensePath,
                HklmLicensePathOverride = hklmLicensePathOverride,
                HklmProfileDiskConfigNodesXmlPath = hklmProfileDiskConfigNodesXmlPath,
                HklmAlsoInit = hklmAlsoInit,
                HklmUserInit = hklmUserInit,

                HkcuIniPath = hkcuIniPath,
                HkcuEnabled = hkcuEnabled,
                HkcuSilent = hkcuSilent,
                HkcuLicensePath = hkcuLicensePath,
                HkcuLicensePathOverride = hkcuLicensePathOverride,
                HkcuLRTSDisabled = hkcuLRTSDisabled,
                HkcuAlsoInit = hkcuAlsoInit,
                HkcuUserInit = hkcuUserInit
            };
        }
    }
}
