// Stand-in for lw.log (the vendor's logging library, not served): the static Log that 030 calls,
// appending each line to the file LogSubName in the folder LogPath.
using System;
using System.IO;

namespace lw.log
{
    /// <summary>
    /// From most to least severe; a message is written when its level is at or above Log.LogLevel.
    /// </summary>
    public enum LogLevel
    {
        LogFatal,
        LogError,
        LogWarning,
        LogInfo,
        LogDebug
    }

    public static class Log
    {
        private static readonly object Sync = new object();

        public static string LogSubName { get; set; } = "lw.log";

        public static LogLevel LogLevel { get; set; } = LogLevel.LogInfo;

        public static string LogPath { get; set; } = ".";

        public static void Fatal(string message) => Write(LogLevel.LogFatal, "FATAL", message);

        public static void Error(string message) => Write(LogLevel.LogError, "ERROR", message);

        public static void Warning(string message) => Write(LogLevel.LogWarning, "WARN ", message);

        public static void Info(string message) => Write(LogLevel.LogInfo, "INFO ", message);

        public static void Debug(string message) => Write(LogLevel.LogDebug, "DEBUG", message);

        private static void Write(LogLevel level, string label, string message)
        {
            if (level > LogLevel)
            {
                return;
            }
            lock (Sync)
            {
                Directory.CreateDirectory(LogPath);
                File.AppendAllText(Path.Combine(LogPath, LogSubName),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {label} {message}{Environment.NewLine}");
            }
        }
    }
}
