/*
 * Declares one write method per severity from Fatal to Debug. Each severity has overloads for an
 * exception, a format string with arguments, and both together. LogManager applies string.Format
 * only when arguments are passed.
 */
using System;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.AppV.Framework.Logging
{
    /// <summary>
    /// Handels logging.
    /// </summary>
    public interface ILogManager
    {
        void WriteFatal(Exception exception);
        void WriteFatal(string message, params object[] args);
        void WriteFatal(Exception exception, string message, params object[] args);
        void WriteError(Exception exception);
        void WriteError(string message, params object[] args);
        void WriteError(Exception exception, string message, params object[] args);
        /// <summary>
        /// Object overloads exist only for Error, Info and Debug; LogManager expands the object
        /// into its type and declared public properties, one per line.
        /// </summary>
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
