/*
 * A do-nothing ILogManager for this console tool, so that framework components which take a logger
 * can be resolved without writing log files.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.LouZip.IoC
{
    /// <summary>
    /// A logger that discards everything. SetLogLevel ignores its input, so LogLevel stays at
    /// default(LogLevel). LogLevelAsString, LogDirectory and LogFileNameAndPath are never set and
    /// stay null.
    /// </summary>
    internal class MockLogManager : ILogManager
    {
        public string LogLevelAsString { get; private set; }
        public string LogDirectory { get; private set; }
        public string LogFileNameAndPath { get; private set; }
        /// <summary>
        /// Depth is the only property with a public setter, and it keeps whatever value is
        /// assigned. Nothing in this class reads it.
        /// </summary>
        public int Depth { get; set; }
        public LogLevel LogLevel { get; private set; }

        public void SetLogLevel(string logLevelString)
        {
        }

        public void Flush()
        {
        }

        public void WriteFatal(Exception exception)
        {
        }

        public void WriteFatal(string message, params object[] args)
        {
        }

        public void WriteFatal(Exception exception, string message, params object[] args)
        {
        }

        public void WriteError(Exception exception)
        {
        }

        public void WriteError(string message, params object[] args)
        {
        }

        public void WriteError(Exception exception, string message, params object[] args)
        {
        }

        public void WriteError(object obj)
        {
        }

        public void WriteWarning(Exception exception)
        {
        }

        public void WriteWarning(string message, params object[] args)
        {
        }

        public void WriteWarning(Exception exception, string message, params object[] args)
        {
        }

        public void WriteInfo(Exception exception)
        {
        }

        public void WriteInfo(string message, params object[] args)
        {
        }

        public void WriteInfo(Exception exception, string message, params object[] args)
        {
        }

        public void WriteInfo(object obj)
        {
        }

        public void WriteDebug(Exception exception)
        {
        }

        public void WriteDebug(string message, params object[] args)
        {
        }

        public void WriteDebug(Exception exception, string message, params object[] args)
        {
        }

        public void WriteDebug(object obj)
        {
        }

        /// <summary>
        /// LogMessage and LogException drop their input just as the Write methods do, whatever
        /// level they are given.
        /// </summary>
        public void LogMessage(LogLevel logLevel, string message)
        {
        }

        public void LogException(LogLevel logLevel, string message, Exception exception)
        {
        }

        /// <summary>
        /// Reports every level as enabled, including levels above LogLevel, even though every write
        /// method discards its input. A caller that checks this before logging still has its
        /// message dropped.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }
    }
}
