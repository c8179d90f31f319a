using System;
using Microsoft.Deployment.WindowsInstaller;

namespace BrisaTec.ProfileUnity.Client.CustomAction
{
    /// <summary>
    /// Wrapper class to handle MSI session operations and provide compatibility with WixToolset.Dtf.
    /// </summary>
    internal class MsiSession
    {
        /// <summary>
        /// Thin wrapper around the DTF Session that adds level-tagged logging and record helpers
        /// for progress messages.
        /// </summary>
        private readonly Session _session;

        /// <summary>
        /// Initializes a new instance of the MsiSession class.
        /// </summary>
        /// <param name="session">The MSI session (uses _session behind the scenes).</param>
        public MsiSession(Session session)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
        }

        /// <summary>
        /// Creates a new record with the specified number of fields.
        /// </summary>
        /// <param name="fieldCount">The number of fields in the record.</param>
        /// <returns>A new Record object.</returns>
        public Record CreateRecord(int fieldCount)
        {
            return new Record(fieldCount);
        }

        /// <summary>
        /// Sets a string value in a record field.
        /// </summary>
        /// <param name="record">The record to modify.</param>
        /// <param name="field">The field number.</param>
        /// <param name="value">The value to set.</param>
        public void RecordSetString(Record record, int field, string value)
        {
            record[field] = value;
        }

        /// <summary>
        /// Sets an integer value in a record field.
        /// </summary>
        /// <param name="record">The record to modify.</param>
        /// <param name="field">The field number.</param>
        /// <param name="value">The value to set.</param>
        public void RecordSetInteger(Record record, int field, int value)
        {
            record[field] = value;
        }

        /// <summary>
        /// Processes a message by passing it to the native MSI Session.
        /// </summary>
        /// <param name="messageType">The type of message to process.</param>
        /// <param name="record">The record containing the message data.</param>
        /// <returns>The result of message processing.</returns>
        public uint MsiProcessMessage(uint messageType, Record record)
        {
            // Microsoft.Deployment.WindowsInstaller.InstallMessage is already defined to match MSI's values
            // so we can use the message type directly
            var messageTypeEnum = (Microsoft.Deployment.WindowsInstaller.InstallMessage)(int)messageType;
            // The uint code is cast through int to the DTF enum. The enum values below have to
            // match real MSI message types for this cast to be meaningful.
            return (uint)_session.Message(messageTypeEnum, record);
        }

        /// <summary>
        /// Logs a message to the MSI log.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="messageType">The type of message to log.</param>
        public void Log(string message, InstallMessage messageType)
        {
            // Log to the MSI log
            switch (messageType)
            {
                // Every level goes to the same MSI log and differs only in the prefix. None of
                // them shows a dialog.
                case InstallMessage.ERROR:
                    _session.Log($"CustomAction ERROR: {message}");
                    LouLog($"CustomAction ERROR: {message}");
                    break;
                case InstallMessage.WARNING:
                    _session.Log($"CustomAction WARNING: {message}");
                    LouLog($"CustomAction WARNING: {message}");
                    break;
                case InstallMessage.INFO:
                case InstallMessage.ACTIONSTART:
                case InstallMessage.PROGRESS:
                // Unlisted values, such as ACTIONSTART or PROGRESS passed to Log, are written as
                // INFO.
                default:
                    _session.Log($"CustomAction INFO: {message}");
                    LouLog($"CustomAction INFO: {message}");
                    break;
            }
        }

        /// <summary>
        /// Additional log target; currently does nothing.
        /// </summary>
        /// <param name="message">The message to log.</param>
        private void LouLog(string message)
        {
        }

        /// <summary>
        /// Gets the underlying MSI Session (use with caution - bypasses the DTF layer).
        /// </summary>
        public Session UnderlyingSession => _session;

        /// <summary>
        /// Message types used for logging and installer messages.
        /// </summary>
        public enum InstallMessage : uint
        {
            /// <summary>
            /// These are used both as log levels and as raw MSI message codes passed to
            /// MsiProcessMessage.
            /// </summary>
            INFO = 0x04000000,
            WARNING = 0x06000000,
            ERROR = 0x01000000,
            ACTIONSTART = 0x08000000,
            PROGRESS = 0x0A000000
        }
    }
}
