using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrisaTec.ProfileUnity.Client.Configure.Files
{
    /*
<configuration>
  <log4net>
    <appender name="File" type="log4net.Appender.FileAppender">
      <file value="%temp%\ProfileUnity\program.log" />
    </appender>
    <root>
      <level value="FATAL" />
      <appender-ref ref="File" />
    </root>
  </log4net>
</configuration>
     */
    internal class Log4NetExeConfig : ILog4NetExeConfig, ILoggingConfig
    {
        /// <summary>
        /// This value is written literally, so %temp% stays unexpanded in the file.
        /// </summary>
        internal const string DefaultLogPath = "%temp%\\ProfileUnity";

        /// <summary>
        /// The level is the root logger's; the path is the folder of the first appender's file.
        /// Both outputs are null when the file is missing. A missing log4net, root, level,
        /// appender or file element makes First throw InvalidOperationException.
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
            logLevel = GetLevelAttribute(xDocument).Value;
            logPath = Folder(GetFileAttribute(xDocument).Value);
        }

        public void Set(string file, string logLevel, string logPath)
        {
            if (!File.Exists(file))
            {
                return;
            }

            var xDocument = XDocument.Load(file);
            GetLevelAttribute(xDocument).Value = TranslateLogLevel(logLevel);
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
            GetLevelAttribute(xDocument).Value = TranslateLogLevel(logLevel);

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
        /// log4net's own level names. Only "DEBUG" and "FATAL" are produced, matching ignores case,
        /// and empty input or any other level becomes "FATAL".
        /// </summary>
        private static string TranslateLogLevel(string logLevel)
        {
            if (!string.IsNullOrEmpty(logLevel) && logLevel.Equals("debug", StringComparison.InvariantCultureIgnoreCase))
            {
                return "DEBUG";
            }

            return "FATAL";
        }

        private static string TranslateLogPath(string logPath)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return DefaultLogPath;
            }

            return logPath;
        }

        /// <summary>
        /// The file keeps its name and moves to the new folder: "%temp%\ProfileUnity\a.log" with
        /// "D:\Logs" gives "D:\Logs\a.log".
        /// </summary>
        private static void SetLogPath(XDocument xDocument, string logPath)
        {
            var fileAttribute = GetFileAttribute(xDocument);
            var name = fileAttribute.Value.Substring(fileAttribute.Value.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            fileAttribute.Value = logPath.TrimEnd('\\', '/') + "\\" + name;
        }

        /// <summary>
        /// Windows paths are split at either separator, so this reads the same on any host.
        /// </summary>
        private static string Folder(string file)
        {
            var separator = file.LastIndexOfAny(new[] { '\\', '/' });
            return separator < 0 ? string.Empty : file.Substring(0, separator);
        }

        private static XElement GetLog4NetElement(XDocument xDocument)
        {
            return xDocument
                .Descendants("configuration")
                .First()
                .Descendants("log4net")
                .First();
        }

        private static XAttribute GetLevelAttribute(XDocument xDocument)
        {
            return GetLog4NetElement(xDocument)
                .Elements("root")
                .First()
                .Elements("level")
                .First()
                .Attributes("value")
                .First();
        }

        private static XAttribute GetFileAttribute(XDocument xDocument)
        {
            return GetLog4NetElement(xDocument)
                .Elements("appender")
                .Descendants("file")
                .First()
                .Attributes("value")
                .First();
        }
    }
}
