/*
 * Records a timestamp in a file and later tells whether that timestamp falls within the current
 * boot. Set writes the current time, and IsUpToDate compares the stored time with a boot time
 * computed from the tick count.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Globalization;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    internal class LastBootTracker : ILastBootTracker
    {
        private const string FileName = "LastBootTracker.txt";

        private readonly ILogManager _logManager;

        public LastBootTracker(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// Returns true when the stored time is at or after the computed boot time. For example, a
        /// file written at 10:05 after a 09:58 boot is up to date, but after a reboot at 11:00 it
        /// is not. A missing file or any parse or IO error gives false.
        /// </summary>
        [Log]
        public virtual bool IsUpToDate(string filePrefix)
        {
            try
            {
                var lastBootTime = GetLastBootTime();
                var fileContent = ReadFile(filePrefix);

                if (string.IsNullOrEmpty(lastBootTime) && string.IsNullOrEmpty(fileContent))
                {
                    return true;
                }

                if (string.IsNullOrEmpty(lastBootTime))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(fileContent))
                {
                    return false;
                }

                // Both strings use the invariant culture's general format, which keeps whole
                // seconds, so they parse back with second precision.
                var lastBootTimeDate = DateTime.Parse(lastBootTime, CultureInfo.InvariantCulture);
                var fileBootTimeDate = DateTime.Parse(fileContent, CultureInfo.InvariantCulture);

                _logManager.WriteDebug($"lastBootTime : {lastBootTimeDate}");
                _logManager.WriteDebug($"fileBootTime : {fileBootTimeDate}");

                return fileBootTimeDate >= lastBootTimeDate;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"LastBootTracker.IsUpToDate exception {e.GetType().Name} {e.Message}");

                return false;
            }
        }

        [Log]
        public virtual void Set(string filePrefix)
        {
            WriteFile(filePrefix);
        }

        [Log]
        protected virtual string ReadFile(string filePrefix)
        {
            // The prefix is joined without a separator, so it must end in one to name a directory;
            // for example, C:\data\ gives C:\data\LastBootTracker.txt.
            var filePath = filePrefix + FileName;

            if (!File.Exists(filePath))
            {
                _logManager.WriteDebug("file does not exist");
                return null;
            }

            var fileInfo = new FileInfo(filePath);
            _logManager.WriteDebug($"found file '{fileInfo.FullName}'");

            var fileContent = File.ReadAllText(filePath);
            _logManager.WriteDebug($"content : {fileContent}");

            return fileContent;
        }

        [Log]
        protected virtual void WriteFile(string filePrefix)
        {
            var filePath = filePrefix + FileName;
            var fileContent = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            _logManager.WriteDebug($"content : {fileContent}");

            File.WriteAllText(filePath, fileContent);
        }

        private string GetLastBootTime()
        {
            // Environment.TickCount is an int of milliseconds since boot. It wraps negative after
            // about 24.9 days of uptime, so it is read as unsigned, which keeps it correct for
            // about 49.7 days of uptime.
            var lastBootTimeDate = DateTime.Now.AddMilliseconds(-unchecked((uint)Environment.TickCount));

            return lastBootTimeDate.ToString(CultureInfo.InvariantCulture);
        }
    }
}
