using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using LwLog = lw.log.Log;
using LwLogLevel = lw.log.LogLevel;

namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray.Utilities
{
    /// <summary>
    /// The Framework's ILogManager over the tray's lw.log Log, so the FlexApp managers write into
    /// the tray's log file at its level.
    /// </summary>
    public class LogManagerShim : ILogManager
    {
        /// <summary>
        /// Compares the enum values numerically, so the result follows LogLevel's numeric order,
        /// not the order of the switches below.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel <= LogLevel;

        public void LogMessage(LogLevel logLevel, string message)
        {
            // Any level not listed, Debug included, is written as Debug.
            switch (logLevel)
            {
                case LogLevel.Fatal: LwLog.Fatal(message); break;
                case LogLevel.Error: LwLog.Error(message); break;
                case LogLevel.Warning: LwLog.Warning(message); break;
                case LogLevel.Info: LwLog.Info(message); break;
                default: LwLog.Debug(message); break;
            }
        }

        /// <summary>
        /// The exception's ToString, with its type, message and stack trace, follows after one
        /// space; a null exception leaves only a trailing space.
        /// </summary>
        public void LogException(LogLevel logLevel, string message, Exception exception) => LogMessage(logLevel, message + " " + exception);

        public string LogLevelAsString => LogLevel.ToString();

        public string LogDirectory => LwLog.LogPath;

        /// <summary>
        /// LogSubName is the file name inside LogPath.
        /// </summary>
        public string LogFileNameAndPath => Path.Combine(LwLog.LogPath, LwLog.LogSubName);

        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        public int Depth { get; set; }

        public LogLevel LogLevel
        {
            get
            {
                // Any lw.log level not listed maps to Debug.
                switch (LwLog.LogLevel)
                {
                    case LwLogLevel.LogFatal: return LogLevel.Fatal;
                    case LwLogLevel.LogError: return LogLevel.Error;
                    case LwLogLevel.LogWarning: return LogLevel.Warning;
                    case LwLogLevel.LogInfo: return LogLevel.Info;
                    default: return LogLevel.Debug;
                }
            }
        }

        public void SetLogLevel(string logLevelString)
        {
            // Case is ignored, e.g. "warning" gives Warning; null throws ArgumentNullException and
            // an unknown name throws ArgumentException. A numeric string such as "7" parses even
            // when undefined and falls to the default branch.
            switch ((LogLevel)Enum.Parse(typeof(LogLevel), logLevelString, true))
            {
                case LogLevel.Fatal: LwLog.LogLevel = LwLogLevel.LogFatal; break;
                case LogLevel.Error: LwLog.LogLevel = LwLogLevel.LogError; break;
                case LogLevel.Warning: LwLog.LogLevel = LwLogLevel.LogWarning; break;
                case LogLevel.Info: LwLog.LogLevel = LwLogLevel.LogInfo; break;
                // Debug and any value not listed set lw.log to LogDebug.
                default: LwLog.LogLevel = LwLogLevel.LogDebug; break;
            }
        }

        // Every line is appended to the file as it is written.
        public void Flush() { }

        /// <summary>
        /// Exception-only overloads log the exception text with no message.
        /// </summary>
        public void WriteFatal(Exception exception) => LogMessage(LogLevel.Fatal, exception.ToString());
        public void WriteFatal(string message, params object[] args) => LogMessage(LogLevel.Fatal, Format(message, args));
        public void WriteFatal(Exception exception, string message, params object[] args) => LogException(LogLevel.Fatal, Format(message, args), exception);

        public void WriteError(Exception exception) => LogMessage(LogLevel.Error, exception.ToString());
        public void WriteError(string message, params object[] args) => LogMessage(LogLevel.Error, Format(message, args));
        public void WriteError(Exception exception, string message, params object[] args) => LogException(LogLevel.Error, Format(message, args), exception);
        /// <summary>
        /// A null object passes a null message on.
        /// </summary>
        public void WriteError(object obj) => LogMessage(LogLevel.Error, obj?.ToString());

        public void WriteWarning(Exception exception) => LogMessage(LogLevel.Warning, exception.ToString());
        public void WriteWarning(string message, params object[] args) => LogMessage(LogLevel.Warning, Format(message, args));
        public void WriteWarning(Exception exception, string message, params object[] args) => LogException(LogLevel.Warning, Format(message, args), exception);

        public void WriteInfo(Exception exception) => LogMessage(LogLevel.Info, exception.ToString());
        public void WriteInfo(string message, params object[] args) => LogMessage(LogLevel.Info, Format(message, args));
        public void WriteInfo(Exception exception, string message, params object[] args) => LogException(LogLevel.Info, Format(message, args), exception);
        public void WriteInfo(object obj) => LogMessage(LogLevel.Info, obj?.ToString());

        public void WriteDebug(Exception exception) => LogMessage(LogLevel.Debug, exception.ToString());
        public void WriteDebug(string message, params object[] args) => LogMessage(LogLevel.Debug, Format(message, args));
        public void WriteDebug(Exception exception, string message, params object[] args) => LogException(LogLevel.Debug, Format(message, args), exception);
        public void WriteDebug(object obj) => LogMessage(LogLevel.Debug, obj?.ToString());

        /// <summary>
        /// Without args the message is written as is, so braces in it are kept; with args,
        /// malformed braces make string.Format throw FormatException.
        /// </summary>
        private static string Format(string message, object[] args) => args == null || args.Length == 0 ? message : string.Format(message, args);
    }
}
