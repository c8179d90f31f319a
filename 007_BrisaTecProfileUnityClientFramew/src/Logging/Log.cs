/*
 * Adapts the ILog interface to an ILogManager. Debug and Error test the runtime type of their
 * argument and pass strings, exceptions and other objects to the matching WriteDebug or WriteError
 * overload, so the log manager sees the specific type instead of object.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    public class Log : BrisaTec.Sys.Io.Cloud.ILog
    {
        private readonly ILogManager _logManager;

        public Log(ILogManager logManager)
        {
            _logManager = logManager;
        }

        #region Implementation of ILog

        public System.IO.TextWriter DebugWriter { get; }

        public System.IO.TextWriter ErrorWriter { get; }

        public void Debug(object obj)
        {
            // A null argument fails both casts and falls through to the object overload.
            var logString = obj as string;
            if (logString != null)
            {
                _logManager.WriteDebug(logString);
                return;
            }

            var logException = obj as Exception;
            if (logException != null)
            {
                _logManager.WriteDebug(logException);
                return;
            }

            _logManager.WriteDebug(obj);
        }

        public void Error(object obj)
        {
            var logString = obj as string;
            if (logString != null)
            {
                _logManager.WriteError(logString);
                return;
            }

            var logException = obj as Exception;
            if (logException != null)
            {
                _logManager.WriteError(logException);
                return;
            }

            _logManager.WriteError(obj);
        }

        #endregion Implementation of ILog
    }
}
