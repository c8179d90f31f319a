/*
 * Declares a logger with a level check, direct message and exception writes, and format-style
 * Write methods for five severities.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    public interface ILogManager
    {
        /// <summary>
        /// Callers can check this first and skip building a message that would not be written.
        /// </summary>
        bool IsEnabled(LogLevel logLevel);

        void LogMessage(LogLevel logLevel, string message);
        void LogException(LogLevel logLevel, string message, Exception exception);

        string LogLevelAsString { get; }

        string LogDirectory { get; }
        string LogFileNameAndPath { get; }

        /// <summary>
        /// Depth is the only property with a setter.
        /// </summary>
        int Depth { get; set; }
        LogLevel LogLevel { get; }

        /// <summary>
        /// Takes the level as a string; LogLevelAsString gives the current level back in the same
        /// string form.
        /// </summary>
        void SetLogLevel(string logLevelString);
        void Flush();

        /// <summary>
        /// Every severity offers an exception form, a message-with-args form and a combined form;
        /// only Error, Info and Debug add an overload that takes a plain object.
        /// </summary>
        void WriteFatal(Exception exception);
        void WriteFatal(string message, params object[] args);
        void WriteFatal(Exception exception, string message, params object[] args);

        void WriteError(Exception exception);
        void WriteError(string message, params object[] args);
        void WriteError(Exception exception, string message, params object[] args);
        void WriteError(object obj);

        void WriteWarning(Exception exception);
        void WriteWarning(string message, params object[] args);
        void WriteWarning(Exception exception, string message, params object[] args);

        void WriteInfo(Exception exception);
        void WriteInfo(string message, params object[] args);
        void WriteInfo(Exception exception, string message, params object[] args);
        void WriteInfo(object obj);

        void WriteDebug(Exception exception);
        void WriteDebug(string message, params object[] args);
        void WriteDebug(Exception exception, string message, params object[] args);
        void WriteDebug(object obj);
    }
}
