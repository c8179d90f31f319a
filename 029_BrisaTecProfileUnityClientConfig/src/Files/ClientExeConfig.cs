/*
 * Reads and rewrites the LogLevel and LogPath entries of a .NET user-settings section, where each
 * entry is a setting element whose value child holds the text. Public methods load the whole file,
 * find the first userSettings element under the first configuration element, locate the named
 * setting beneath it and save after editing. A missing file is a silent no-op. Set, SetLogLevel
 * and SetLogPath translate their input first; SetRaw does not.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrisaTec.ProfileUnity.Client.Configure.Files
{
    /*
<?xml version="1.0" encoding="utf-8" ?>
<configuration>
  <userSettings>
    <BrisaTec.ProfileUnity.Client.Properties.Settings >
      <setting name="LogLevel" serializeAs="String">
        <value>Fatal</value>
      </setting>
      <setting name="LogPath" serializeAs="String">
        <value />
      </setting>
    </BrisaTec.ProfileUnity.Client.Properties.Settings>
  </userSettings>
</configuration>
     */

    internal class ClientExeConfig : IClientExeConfig, ILoggingConfig
    {
        /// <summary>
        /// Used when an empty path is requested; the %temp% variable stays unexpanded in the file.
        /// </summary>
        internal const string DefaultLogPath = "%temp%\\ProfileUnity";

        /// <summary>
        /// Both outputs remain null if the file is missing.
        /// </summary>
        public void Get(string file, out string logLevel, out string logPath)
        {
            logLevel = null;
            logPath = null;

            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xUserSettings = GetUserSettingsElement(xDocument);

            logLevel = GetSetting(xUserSettings, "LogLevel");
            logPath = GetSetting(xUserSettings, "LogPath");
        }

        public void SetRaw(string file, string logLevel, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xUserSettings = GetUserSettingsElement(xDocument);

            // Values are stored exactly as passed, apart from null becoming an empty value
            // element.
            SetSetting(xUserSettings, "LogLevel", logLevel);
            SetSetting(xUserSettings, "LogPath", logPath);

            xDocument.Save(file);
        }

        public void Set(string file, string logLevel, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xUserSettings = GetUserSettingsElement(xDocument);

            SetSetting(xUserSettings, "LogLevel", TranslateLogLevel(logLevel));
            SetSetting(xUserSettings, "LogPath", TranslateLogPath(logPath));

            xDocument.Save(file);
        }

        public void SetLogLevel(string file, string logLevel)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xUserSettings = GetUserSettingsElement(xDocument);

            SetSetting(xUserSettings, "LogLevel", TranslateLogLevel(logLevel));

            xDocument.Save(file);
        }

        public void SetLogPath(string file, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xUserSettings = GetUserSettingsElement(xDocument);

            SetSetting(xUserSettings, "LogPath", TranslateLogPath(logPath));

            xDocument.Save(file);
        }

        /// <summary>
        /// Normalises to the two capitalised values this format uses. "debug" in any case gives
        /// "Debug"; empty, "fatal" or any other text such as "Warn" gives "Fatal".
        /// </summary>
        private static string TranslateLogLevel(string logLevel)
        {
            if (string.IsNullOrEmpty(logLevel))
            {
                return "Fatal";
            }

            if (logLevel.Equals("debug", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Debug";
            }

            if (logLevel.Equals("fatal", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Fatal";
            }

            return "Fatal";
        }

        private static string TranslateLogPath(string logPath)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return DefaultLogPath;
            }

            return logPath;
        }

        private static XElement GetUserSettingsElement(XDocument xDocument)
        {
            var descendantsElements =
                xDocument
                    .Descendants("configuration")
                    .First()
                    .Descendants("userSettings")
                    .First();

            return descendantsElements;
        }

        /// <summary>
        /// Finds the first setting element at any depth whose name attribute equals settingName
        /// exactly, skipping settings without a name, then takes its first value child. Either
        /// First throws InvalidOperationException when nothing matches; e.g. a file with only a
        /// LogLevel setting fails on LogPath.
        /// </summary>
        private static XElement GetSettingElement(XElement xUserSettings, string settingName)
        {
            var descendantsElements =
                xUserSettings
                    .Descendants("setting")
                    .First(x =>
                    {
                        var att = x.Attribute("name");
                        return att != null && att.Value == settingName;
                    })
                    .Descendants("value")
                    .First();

            return descendantsElements;
        }

        private static string GetSetting(XElement xUserSettings, string settingName)
        {
            return GetSettingElement(xUserSettings, settingName).Value;
        }

        private static void SetSetting(XElement xUserSettings, string settingName, string value)
        {
            // Setting XElement.Value replaces the element's content with text, so a self-closing
            // value element gains text. Null is turned into an empty string because the setter
            // rejects null.
            GetSettingElement(xUserSettings, settingName).Value = value ?? string.Empty;
        }
    }
}
