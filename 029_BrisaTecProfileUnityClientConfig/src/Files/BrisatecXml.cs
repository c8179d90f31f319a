/*
 * Reads and rewrites the level and path attributes of the first log element under the first
 * configuration element of an XML file. Each public method loads the whole document, edits through
 * the attribute helpers and saves it back, and returns quietly when the file is missing. Set,
 * SetLogLevel and SetLogPath translate their values first, while SetRaw writes them as given.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrisaTec.ProfileUnity.Client.Configure.Files
{
    /*
           <configuration>
               <log level="error" writeMethod="TraceEvent" path="%temp%\ProfileUnity"/>
           </configuration>
       */
    internal class BrisatecXml : IBrisatecXml, ILoggingConfig
    {
        /// <summary>
        /// Outputs stay null when the file is missing; if the element or attribute is absent, First
        /// throws InvalidOperationException instead.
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
            logLevel = GetLogLevel(xDocument);
            logPath = GetLogPath(xDocument);
        }

        /// <summary>
        /// Writes values untranslated, except that a null becomes an empty attribute through the
        /// setter helpers.
        /// </summary>
        public void SetRaw(string file, string logLevel, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            SetLogLevel(xDocument, logLevel);
            SetLogPath(xDocument, logPath);

            xDocument.Save(file);
        }

        /// <summary>
        /// Both attributes change in one load and save cycle.
        /// </summary>
        public void Set(string file, string logLevel, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            SetLogLevel(xDocument, TranslateLogLevel(logLevel));
            SetLogPath(xDocument, TranslateLogPath(logPath));

            xDocument.Save(file);
        }

        public void SetLogLevel(string file, string logLevel)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            SetLogLevel(xDocument, TranslateLogLevel(logLevel));

            xDocument.Save(file);
        }

        public void SetLogPath(string file, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            SetLogPath(xDocument, TranslateLogPath(logPath));

            xDocument.Save(file);
        }

        /// <summary>
        /// Maps any level onto this file's two lowercase values. "DEBUG" in any case gives "debug",
        /// while empty, "fatal", "Info" or any other text gives "error".
        /// </summary>
        private static string TranslateLogLevel(string logLevel)
        {
            if (string.IsNullOrEmpty(logLevel))
            {
                return "error";
            }

            if (logLevel.Equals("debug", StringComparison.InvariantCultureIgnoreCase))
            {
                return "debug";
            }

            if (logLevel.Equals("fatal", StringComparison.InvariantCultureIgnoreCase))
            {
                return "error";
            }

            return "error";
        }

        /// <summary>
        /// An empty path is replaced by the temp-based default folder; any other value is stored
        /// unchanged, including unexpanded environment variables.
        /// </summary>
        private static string TranslateLogPath(string logPath)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return "%temp%\\ProfileUnity";
            }

            return logPath;
        }

        /// <summary>
        /// Descendants searches at any depth, so a log element nested deeper still matches; each
        /// First throws when nothing is found.
        /// </summary>
        private static XAttribute GetLogLevelAttribute(XDocument xDocument)
        {
            var attributes =
                xDocument
                    .Descendants("configuration")
                    .First()
                    .Descendants("log")
                    .First()
                    .Attributes("level")
                    .First();

            return attributes;
        }

        private static XAttribute GetLogPathAttribute(XDocument xDocument)
        {
            var attributes =
                xDocument
                    .Descendants("configuration")
                    .First()
                    .Descendants("log")
                    .First()
                    .Attributes("path")
                    .First();

            return attributes;
        }

        private static string GetLogLevel(XDocument xDocument)
        {
            return GetLogLevelAttribute(xDocument).Value;
        }

        private static string GetLogPath(XDocument xDocument)
        {
            return GetLogPathAttribute(xDocument).Value;
        }

        private static void SetLogLevel(XDocument xDocument, string value)
        {
            // Null is stored as an empty string because XAttribute.Value rejects null.
            GetLogLevelAttribute(xDocument).Value = value ?? string.Empty;
        }

        private static void SetLogPath(XDocument xDocument, string value)
        {
            GetLogPathAttribute(xDocument).Value = value ?? string.Empty;
        }
    }
}
