/*
 * Writes leveled log lines to the console and appends them to one file. The enabled severities are
 * held as a cumulative bit mask set from a level name. Every public write call funnels through the
 * protected WriteMessage overloads, which check _logPath and the level's bit, format and indent
 * the text by a per-thread depth, and pass it to the final writer that stamps time, thread and
 * level. Exceptions are flattened by Sanitize, and objects are dumped property by property through
 * WriteObject. Each instance has its own depth table, guarded by a static lock, and a second
 * static lock serializes file appends across all instances in the process.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Logging
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys;

    /// <summary>
    /// Each severity is its own bit, ordered from most severe (1) to least (16). The LogLevel
    /// property stores the union of a chosen level and every more severe one, so Warning gives
    /// 1|2|4 = 7.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Info = 8,
        Debug = 16,
    }

    public class LogManager : ILogManager
    {
        #region Singleton

        /// <summary>
        /// Static, so one lock guards the depth table of every instance, even though each instance
        /// has its own table.
        /// </summary>
        private static readonly object DepthLocker = new object();

        /// <summary>
        /// Serializes appends to log files across all loggers in this process.
        /// </summary>
        private static readonly object FileLocker = new object();

        #endregion

        /// <summary>
        /// {0} receives the rejected string exactly as given, before trimming.
        /// </summary>
        private const string LogLevelCouldNotBeSet = "Log level could not be set to: {0}";

        private const string LogLevelUpdated = "Log level has been updated to {0}.";

        /// <summary>
        /// Starts as "error" to match the default mask of Fatal and Error.
        /// </summary>
        public string LogLevelAsString { get; private set; } = "error";
        public LogLevel LogLevel { get; private set; } = LogLevel.Fatal | LogLevel.Error;

        /// <summary>
        /// Spaces of indentation added per depth level.
        /// </summary>
        private const int Indent = 3;

        private const string ConversionPattern =
            "%date{yyyy-MM-dd HH:mm:ss.fff} [%thread] %-5level - %message%newline";

        private const LogLevel Fatal = (LogLevel.Fatal);
        private const LogLevel Error = (LogLevel.Fatal | LogLevel.Error);
        private const LogLevel Warning = (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning);
        private const LogLevel Info = (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info);
        private const LogLevel Debug = (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info |
                                        LogLevel.Debug);

        /// <summary>
        /// Maps a managed thread id to its indentation depth, so nesting on one thread does not
        /// indent another thread's lines.
        /// </summary>
        private readonly Dictionary<int, int> _depthDictionary = new Dictionary<int, int>();
        private bool _loaded;
        private string _loggerName;
        private string _logPath;

        /// <summary>
        /// Leaves level and mask at their defaults and _logPath null until a derived class calls
        /// Setup.
        /// </summary>
        protected LogManager()
        {
        }

        /// <summary>
        /// The level string is parsed as in SetLogLevel, without the change being logged, and no
        /// logger name is set.
        /// </summary>
        public LogManager(string logLevelString, string logPath, bool initializeOnFirstWrite = false)
        {
            Setup(logLevelString, logPath, null);
        }

        /// <summary>
        /// Null while _logPath is null, because Path.GetDirectoryName returns null for null input.
        /// </summary>
        public string LogDirectory
        {
            get { return Path.GetDirectoryName(_logPath); }
        }

        public int Depth
        {
            // A thread seen for the first time is seeded with the depth stored for managed thread
            // id 1 (0 if none), and that value is recorded for it. For example, if thread 1 is at
            // depth 2, a new worker thread also starts at 2 rather than 0.
            get
            {
                lock (DepthLocker)
                {
                    if (_depthDictionary.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    {
                        return _depthDictionary[Thread.CurrentThread.ManagedThreadId];
                    }

                    var bootstrappingDepth = _depthDictionary.ContainsKey(1) ? _depthDictionary[1] : 0;
                    _depthDictionary[Thread.CurrentThread.ManagedThreadId] = bootstrappingDepth;
                    return _depthDictionary[Thread.CurrentThread.ManagedThreadId];
                }
            }
            set
            {
                lock (DepthLocker)
                {
                    // Negative values clamp to 0, so an unbalanced decrement cannot produce a
                    // negative PadRight width, which would throw.
                    _depthDictionary[Thread.CurrentThread.ManagedThreadId] = value < 0 ? 0 : value;
                }
            }
        }

        public virtual void WriteFatal(Exception exception)
        {
            WriteMessage(LogLevel.Fatal, exception);
        }

        public virtual void WriteFatal(string message, params object[] args)
        {
            WriteMessage(LogLevel.Fatal, message, args);
        }

        public virtual void WriteFatal(Exception exception, string message, params object[] args)
        {
            WriteMessage(LogLevel.Fatal, exception, message, args);
        }

        public virtual void WriteError(Exception exception)
        {
            WriteMessage(LogLevel.Error, exception);
        }

        public virtual void WriteError(string message, params object[] args)
        {
            WriteMessage(LogLevel.Error, message, args);
        }

        public virtual void WriteError(Exception exception, string message, params object[] args)
        {
            WriteMessage(LogLevel.Error, exception, message, args);
        }

        public virtual void WriteWarning(Exception exception)
        {
            WriteMessage(LogLevel.Warning, exception);
        }

        public virtual void WriteWarning(string message, params object[] args)
        {
            WriteMessage(LogLevel.Warning, message, args);
        }

        public virtual void WriteWarning(Exception exception, string message, params object[] args)
        {
            WriteMessage(LogLevel.Warning, exception, message, args);
        }

        public virtual void WriteInfo(Exception exception)
        {
            WriteMessage(LogLevel.Info, exception);
        }

        public virtual void WriteInfo(string message, params object[] args)
        {
            WriteMessage(LogLevel.Info, message, args);
        }

        public virtual void WriteInfo(Exception exception, string message, params object[] args)
        {
            WriteMessage(LogLevel.Info, exception, message, args);
        }

        public virtual void WriteDebug(Exception exception)
        {
            WriteMessage(LogLevel.Debug, exception);
        }

        public virtual void WriteDebug(string message, params object[] args)
        {
            WriteMessage(LogLevel.Debug, message, args);
        }

        public virtual void WriteDebug(Exception exception, string message, params object[] args)
        {
            WriteMessage(LogLevel.Debug, exception, message, args);
        }

        /// <summary>
        /// The level is checked here as well as in WriteMessage so that the reflection walk in
        /// WriteObject is skipped when Debug is off. Each dumped line is then written as its own
        /// Debug message.
        /// </summary>
        public void WriteDebug(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Debug))
            {
                WriteObject(obj, x => { WriteMessage(LogLevel.Debug, x); });
            }
        }

        public void WriteInfo(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Info))
            {
                WriteObject(obj, x => { WriteMessage(LogLevel.Info, x); });
            }
        }

        /// <summary>
        /// Same pattern as WriteDebug(object), gated on the Error bit, which the default mask
        /// includes.
        /// </summary>
        public void WriteError(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Error))
            {
                WriteObject(obj, x => { WriteMessage(LogLevel.Error, x); });
            }
        }

        public void SetLogLevel(string logLevelString)
        {
            SetLogLevel(logLevelString, true);
        }

        /// <summary>
        /// Parses the name case-insensitively after trimming and replaces the mask with that level
        /// plus every more severe one. If the mask already matches, it returns without logging. An
        /// unparseable name logs an Error and keeps the current mask, and a null name throws at
        /// Trim.
        /// </summary>
        public void SetLogLevel(string logLevelString, bool logChange)
        {
            // Enum.TryParse also accepts numbers and comma lists. For example, "3" or "fatal,
            // error" both yield the combined value 3, which matches no case below and reaches the
            // throw.
            if (!Enum.TryParse(logLevelString.Trim(), true, out LogLevel logLevel))
            {
                WriteError(string.Format(LogLevelCouldNotBeSet, logLevelString));
                return;
            }

            switch (logLevel)
            {
                case LogLevel.Fatal:
                    if (LogLevel == LogLevel.Fatal) return;
                    LogLevel = LogLevel.Fatal;
                    LogLevelAsString = "fatal";
                    break;
                case LogLevel.Error:
                    if (LogLevel == (LogLevel.Fatal | LogLevel.Error)) return;
                    LogLevel = LogLevel.Fatal | LogLevel.Error;
                    LogLevelAsString = "error";
                    break;
                case LogLevel.Warning:
                    if (LogLevel == (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning)) return;
                    LogLevel = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning;
                    LogLevelAsString = "warning";
                    break;
                case LogLevel.Info:
                    if (LogLevel == (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info)) return;
                    LogLevel = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info;
                    LogLevelAsString = "info";
                    break;
                case LogLevel.Debug:
                    if (LogLevel == (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info |
                                     LogLevel.Debug)) return;
                    LogLevel = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info |
                               LogLevel.Debug;
                    LogLevelAsString = "debug";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Logged at Debug, so the message only appears when the new level is debug.
            if (logChange)
            {
                WriteDebug(string.Format(LogLevelUpdated, LogLevelAsString));
            }
        }

        protected void Setup(string logLevelString, string logPath, string loggerName)
        {
            // The string is stored raw first. If the parsed level equals the current mask,
            // SetLogLevel returns early and this untrimmed, unnormalized text stays as
            // LogLevelAsString, e.g. " Error " on a new instance.
            LogLevelAsString = logLevelString;
            // The level is applied before _logPath and _loggerName are assigned below.
            SetLogLevel(LogLevelAsString, false);
            _logPath = logPath;
            _loggerName = loggerName;
        }

        protected virtual void WriteHeader()
        {
        }

        /// <summary>
        /// This is the final writer for every path. It compares the single level's numeric value
        /// with the whole mask, which works as a threshold because the mask of all levels up to L
        /// equals 2L-1. For example, Debug (16) &gt; Info's mask (15) drops the line, while Info
        /// (8) passes.
        /// </summary>
        protected void WriteMessage(string message, LogLevel logLevel)
        {
            if (logLevel > LogLevel) return;

            // Each line gets a millisecond timestamp, the managed thread id in brackets and the
            // upper-case level name before the text.
            message =
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {logLevel.ToString().ToUpperInvariant()} - {message}";
            Console.WriteLine(message);
            // A bare file name has no directory part, so folder is empty and no directory is
            // created. A null result is mapped to empty as well.
            var folder = Path.GetDirectoryName(_logPath) ?? "";

            if (folder.Length > 0 && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // The file is opened and closed on each call. Writes from this process are serialized
            // by a lock; concurrent writes from other processes can still fail with an IOException.
            lock (FileLocker)
            {
                // Lines end with CRLF regardless of platform.
                File.AppendAllText(_logPath, message + "\r\n");
            }
        }

        /// <summary>
        /// Unlike the other overloads, this one applies no depth indentation. The exception must
        /// not be null, because Sanitize dereferences it at once.
        /// </summary>
        protected void WriteMessage(LogLevel logLevel, Exception exception)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;

            WriteMessage(Sanitize(exception), logLevel);
        }

        protected void WriteMessage(LogLevel logLevel, string message, params object[] args)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;


            // Formatting runs only when args are given, so a message containing literal braces is
            // written unchanged when passed alone. With args, the message must be a valid format
            // string or string.Format throws.
            if (!(args == null || args.Length == 0))
            {
                message = string.Format(message, args);
            }

            // Depth is read under DepthLocker for the calling thread. For example, depth 2 with
            // Indent 3 gives 6 leading spaces.
            message = "".PadRight(Depth * Indent, ' ') + message;

            WriteMessage(message, logLevel);
        }

        /// <summary>
        /// The message is formatted with the args, indented, and followed by the exception details.
        /// </summary>
        protected void WriteMessage(LogLevel logLevel, Exception exception, string message, params object[] args)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;

            if (!(args == null || args.Length == 0))
            {
                message = string.Format(message, args);
            }

            message = "".PadRight(Depth * Indent, ' ') + message;

            if (exception != null)
            {
                // Only the message line carries the depth indent. The exception block starts on a
                // new line without it.
                message = message + Environment.NewLine + Sanitize(exception);
            }

            WriteMessage(message, logLevel);
        }

        /// <summary>
        /// Builds the type name, the message, then the stack trace one frame per line with
        /// interception and proxy frames left out. An inner exception is appended once, as type and
        /// message only. The recursive call turns off both its stack trace and its own inner
        /// exception, so deeper inner exceptions are not written.
        /// </summary>
        private string Sanitize(Exception exception, bool includeInnerException = true, bool includeStackTrace = true)
        {
            var sb = new StringBuilder();
            sb.AppendLine(exception.GetType().Name);
            sb.AppendLine(exception.Message);
            if (exception.StackTrace != null && includeStackTrace)
            {
                // The trace is split on CRLF with empty entries dropped. Frames are matched by
                // their leading text, including the three-space indent before "at".
                foreach (var item in exception.StackTrace.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !x.StartsWith("   at Castle."))
                    .Where(x =>
                        !x.StartsWith(
                            "   at BrisaTec.ProfileUnity.Client.Framework.Interception.DynamicProxyV2Wrapper.Intercept(IInvocation castleInvocation)"))
                    .Where(x =>
                        !x.StartsWith(
                            "   at BrisaTec.ProfileUnity.Client.Framework.Logging.LogInterceptor.Intercept(IInvocation invocation)"))
                    .Where(x =>
                        !x.StartsWith(
                            "   at BrisaTec.ProfileUnity.Client.Framework.Interception.InvocationOnProxy.CallTargetMethod()"))
                    .Where(x => !x.StartsWith("   at (Object , Object[] )"))
                    .Where(x => !x.StartsWith("   at Ninject.Extensions.Interception.Invocation.InvocationBase.Proceed()")))
                {
                    sb.AppendLine(item);
                }
            }

            if (exception.InnerException != null && includeInnerException)
            {
                sb.AppendLine("Inner Exception:");
                sb.AppendLine(Sanitize(exception.InnerException, false, false));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds parallel name and value lists, starting with a Type row, from the public instance
        /// properties declared on the object's own type; inherited ones are left out. Properties
        /// whose type code is Object are replaced by a placeholder; this covers classes, structs
        /// such as Guid, and nullable types. Properties marked PasswordPropertyText print as null
        /// without being read.
        /// </summary>
        private void WriteObject(object obj, Action<string> write)
        {
            try
            {
                // A null object writes nothing, not even the header line.
                if (obj == null) return;


                List<string> propertyNames = new List<string>(),
                    propertyValues = new List<string>();

                propertyNames.Add("Type");
                propertyValues.Add(obj.GetType().Name);

                foreach (var pi in obj.GetType()
                    .GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance))
                {
                    try
                    {
                        propertyNames.Add(pi.Name);
                        object propertyValue;
                        if (Type.GetTypeCode(pi.PropertyType) == TypeCode.Object)

                        {
                            propertyValue = "[sub-objects are not logged]";
                        }
                        else

                        {
                            propertyValue = pi.IsDefined(typeof(PasswordPropertyTextAttribute), false)
                                ? null
                                : pi.GetValue(obj, null);
                        }

                        propertyValues.Add(propertyValue == null ? "null" : propertyValue.ToString());
                    }
                    catch (Exception e)
                    {
                        // A getter that throws records its message in place of the value, so the
                        // remaining properties are still listed.
                        propertyValues.Add("ERROR!!" + e.Message);
                    }
                }

                // Label width is the longest property name plus two. Each row pads "   name:" to
                // that width with PadRight, which never truncates.
                var l = propertyNames.Max(x => x.Length) + 2;

                // The type name is written as a header line, then one line per row. Each line is a
                // separate log message at the caller's level and is indented by the current depth.
                write.Invoke(obj.GetType().Name);

                for (int i = 0; i < propertyNames.Count; i++)
                {
                    var propertyName = propertyNames[i];
                    var propertyValue = propertyValues[i];
                    write.Invoke(("   " + propertyName + ":").PadRight(l, ' ') + propertyValue);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The message goes through the args overload with an empty args array. It is never passed
        /// to string.Format, so braces are written as they are.
        /// </summary>
        public void LogMessage(LogLevel logLevel, string message)
        {
            this.WriteMessage(logLevel, message);
        }

        /// <summary>
        /// The message is written followed by the exception details.
        /// </summary>
        public void LogException(LogLevel logLevel, string message, Exception exception)
        {
            // A null exception is allowed here, and only the indented message is then written.
            this.WriteMessage(logLevel, exception, message);
        }
    }
}
