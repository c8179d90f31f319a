/*
 * Reads and rewrites the LogLevel and LogPath child elements of the first ConfigFile element in an
 * XML file. Every public method loads the file, edits the text of those elements and saves the
 * whole document, and does nothing when the file does not exist. The translating setters map
 * levels to "Debug" or "Fatal" and empty paths to the temp-based default; SetRaw writes values as
 * given.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrisaTec.ProfileUnity.Client.Configure.Files
{
    /*
     <ConfigFile>
         <LogLevel></LogLevel>
         <LogPath></LogPath>
     </ConfigFile>
     */
    internal class CommonConfig : ICommonConfig, ILoggingConfig
    {
        internal const string DefaultLogPath = "%temp%\\ProfileUnity";

        /// <summary>
        /// Outputs remain null for a missing file; for an existing file without the expected
        /// elements, First throws InvalidOperationException.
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
            var xConfigFileElement = GetConfigFileElement(xDocument);

            logLevel = GetSetting(xConfigFileElement, "LogLevel");
            logPath = GetSetting(xConfigFileElement, "LogPath");
        }

        public void SetRaw(string file, string logLevel, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xConfigFileElement = GetConfigFileElement(xDocument);

            SetSetting(xConfigFileElement, "LogLevel", logLevel);
            SetSetting(xConfigFileElement, "LogPath", logPath);

            xDocument.Save(file);
        }

        /// <summary>
        /// Level and path are changed together and saved once.
        /// </summary>
        public void Set(string file, string logLevel, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xConfigFileElement = GetConfigFileElement(xDocument);

            SetSetting(xConfigFileElement, "LogLevel", TranslateLogLevel(logLevel));
            SetSetting(xConfigFileElement, "LogPath", TranslateLogPath(logPath));

            xDocument.Save(file);
        }

        public void SetLogLevel(string file, string logLevel)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xConfigFileElement = GetConfigFileElement(xDocument);

            SetSetting(xConfigFileElement, "LogLevel", TranslateLogLevel(logLevel));

            xDocument.Save(file);
        }

        public void SetLogPath(string file, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            var xConfigFileElement = GetConfigFileElement(xDocument);

            SetSetting(xConfigFileElement, "LogPath", TranslateLogPath(logPath));

            xDocument.Save(file);
        }

        /// <summary>
        /// Any input other than a case-insensitive "debug" ends up as "Fatal", e.g. "Error" becomes
        /// "Fatal" and "DeBuG" becomes "Debug".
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

        /// <summary>
        /// Only null or empty paths get the default; whitespace-only or other values pass through
        /// untouched.
        /// </summary>
        private static string TranslateLogPath(string logPath)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return DefaultLogPath;
            }

            return logPath;
        }

        /// <summary>
        /// The ConfigFile element may sit at any depth; only the first one found is used.
        /// </summary>
        private static XElement GetConfigFileElement(XDocument xDocument)
        {
            var descendantsElements = xDocument
                .Descendants("ConfigFile")
                .First();

            return descendantsElements;
        }

        /// <summary>
        /// Element names are matched case-sensitively, so a "loglevel" element would not match and
        /// First would throw.
        /// </summary>
        private static XElement GetSettingElement(XElement xConfigFileElement, string settingName)
        {
            var descendantsElements = xConfigFileElement.Descendants(settingName).First();
            return descendantsElements;
        }

        private static string GetSetting(XElement xConfigFileElement, string settingName)
        {
            return GetSettingElement(xConfigFileElement, settingName).Value;
        }

        private static void SetSetting(XElement xConfigFileElement, string settingName, string value)
        {
            // An empty string replaces null, since XElement.Value cannot be set to null; an empty
            // value leaves an empty element.
            GetSettingElement(xConfigFileElement, settingName).Value = value ?? string.Empty;
        }
    }
}
