/*
 * Logging contract with five severities matching LogLevel: Fatal, Error, Warning, Info and Debug.
 * Each severity accepts an exception, a message with params arguments, or both. Error, Info and
 * Debug also accept a plain object, which Fatal and Warning lack, so a call passing an object at
 * those two levels binds to another overload or fails to compile.
 */
using System;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging
{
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
