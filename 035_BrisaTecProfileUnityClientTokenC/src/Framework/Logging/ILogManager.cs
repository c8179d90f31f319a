/*
 * Logging contract with five severities, Fatal through Debug. Each severity has overloads taking
 * an exception, a format string with arguments, or both. Error, Info and Debug also take a plain
 * object. In LogManager, the object overloads dump the object's public properties, and calls for a
 * level are dropped unless the configured level includes it.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Logging
{
    using System;

    public interface ILogManager
    {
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
