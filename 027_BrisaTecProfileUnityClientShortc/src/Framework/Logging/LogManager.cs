/*
 * Writes leveled log lines to the console and appends them to a single file. It supports a level
 * filter, per-thread indentation, and helpers that format exceptions and dump an object's simple
 * properties. Every public write method funnels into WriteMessage overloads, which check the level
 * flags, format arguments and prefix depth indentation. The final step adds a timestamp, thread id
 * and level name before output. The level is stored as a cumulative flag set, so choosing one
 * level enables it and every more severe one. Setup must supply the log path; with a blank path
 * the public write methods output nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging
{
    public class LogManager : ILogManager
    {
        private const string LogLevelCouldNotBeSet = "Log level could not be set to: {0}";
        private const string LogLevelUpdated = "Log level has been updated to {0}.";

        /// <summary>
        /// Spaces added per depth level. A Depth of 2 prefixes six spaces to each message.
        /// </summary>
        private const int Indent = 3;

        private const string ConversionPattern = @"%date{yyyy-MM-dd HH:mm:ss.fff} [%thread] %-5level - %message%newline";

        /// <summary>
        /// Each constant includes its own flag and every more severe one. For example, Warning is
        /// Fatal, Error and Warning together, so a HasFlag check for Info fails at that level.
        /// </summary>
        private const LogLevel Fatal = LogLevel.Fatal;
        private const LogLevel Error = Fatal | LogLevel.Error;
        private const LogLevel Warning = Fatal | LogLevel.Error | LogLevel.Warning;
        private const LogLevel Info = Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info;
        private const LogLevel Debug = Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug;

        /// <summary>
        /// Both locks are static, so file appends are serialized across all instances in the
        /// process, even though each instance has its own depth map.
        /// </summary>
        private static readonly object DepthLocker = new object();

        private static readonly object FileLocker = new object();

        /// <summary>
        /// Maps a managed thread id to that thread's indentation depth.
        /// </summary>
        private readonly Dictionary<int, int> _depthDictionary = new Dictionary<int, int>();

        private bool _loaded;

        private string _loggerName;

        private string _logPath;

        public string LogLevelAsString { get; private set; } = "error";

        /// <summary>
        /// The default equals the Error constant, matching the default LogLevelAsString.
        /// </summary>
        public LogLevel LogLevel { get; private set; } = LogLevel.Fatal | LogLevel.Error;

        protected LogManager()
        {
        }

        public LogManager(string logLevelString, string logPath, bool initializeOnFirstWrite = false)
        {
            Setup(logLevelString, logPath, null);
        }

        public string LogDirectory => Path.GetDirectoryName(_logPath);

        /// <summary>
        /// Indentation is tracked separately for each thread. A negative value is stored as zero.
        /// </summary>
        public int Depth
        {
            get
            {
                lock (DepthLocker)
                {
                    if (_depthDictionary.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                        return _depthDictionary[Thread.CurrentThread.ManagedThreadId];

                    // A thread with no entry yet starts from the depth recorded for managed thread
                    // 1, or zero if there is none. That starting value is then stored for the
                    // thread.
                    var depth = _depthDictionary.ContainsKey(1) ? _depthDictionary[1] : 0;
                    _depthDictionary[Thread.CurrentThread.ManagedThreadId] = depth;
                    return _depthDictionary[Thread.CurrentThread.ManagedThreadId];
                }
            }
            set
            {
                lock (DepthLocker)
                {
                    _depthDictionary[Thread.CurrentThread.ManagedThreadId] = value < 0 ? 0 : value;
                }
            }
        }

        public void SetLogLevel(string logLevelString)
        {
            SetLogLevel(logLevelString, true);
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

        public void WriteDebug(object obj)
        {
            // Checking the level here avoids reflecting over the object when its lines would be
            // filtered out anyway.
            if (LogLevel.HasFlag(LogLevel.Debug))
                WriteObject(obj, x => WriteMessage(LogLevel.Debug, x));
        }

        public void WriteInfo(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Info))
                WriteObject(obj, x => WriteMessage(LogLevel.Info, x));
        }

        public void WriteError(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Error))
                WriteObject(obj, x => WriteMessage(LogLevel.Error, x));
        }

        public void SetLogLevel(string logLevelString, bool logChange)
        {
            // The input is trimmed and parsed without regard to case, so " Debug" selects Debug.
            // An unparsable string is logged as an error and the current level is kept.
            if (!Enum.TryParse(logLevelString.Trim(), true, out LogLevel logLevel))
            {
                WriteError(string.Format(LogLevelCouldNotBeSet, logLevelString));
                return;
            }

            // Each case maps the single parsed flag to its cumulative set. If that set is already
            // active, the method returns early without logging. Any other parsed value throws
            // ArgumentOutOfRangeException.
            switch (logLevel)
            {
                case LogLevel.Fatal:
                    if (LogLevel == Fatal) return;
                    LogLevel = Fatal;
                    LogLevelAsString = "fatal";
                    break;
                case LogLevel.Error:
                    if (LogLevel == Error) return;
                    LogLevel = Error;
                    LogLevelAsString = "error";
                    break;
                case LogLevel.Warning:
                    if (LogLevel == Warning) return;
                    LogLevel = Warning;
                    LogLevelAsString = "warning";
                    break;
                case LogLevel.Info:
                    if (LogLevel == Info) return;
                    LogLevel = Info;
                    LogLevelAsString = "info";
                    break;
                case LogLevel.Debug:
                    if (LogLevel == Debug) return;
                    LogLevel = Debug;
                    LogLevelAsString = "debug";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // The change is logged at Debug, so the message appears only when the new level
            // includes Debug.
            if (logChange)
                WriteDebug(string.Format(LogLevelUpdated, LogLevelAsString));
        }

        public void LogMessage(LogLevel logLevel, string message)
        {
            WriteMessage(logLevel, message);
        }

        public void LogException(LogLevel logLevel, string message, Exception exception)
        {
            WriteMessage(logLevel, exception, message);
        }

        /// <summary>
        /// Stores the raw string first, then lets SetLogLevel parse it and set the level without
        /// logging the change.
        /// </summary>
        protected void Setup(string logLevelString, string logPath, string loggerName)
        {
            LogLevelAsString = logLevelString;
            SetLogLevel(LogLevelAsString, false);

            _logPath = logPath;
            _loggerName = loggerName;
        }

        protected virtual void WriteHeader()
        {
        }

        protected void WriteMessage(string message, LogLevel logLevel)
        {
            if (logLevel > LogLevel) return;

            // Builds the final line from the local time with milliseconds, the managed thread id
            // and the upper-cased level name. It echoes the line to the console before writing the
            // file.
            message = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {logLevel.ToString().ToUpperInvariant()} - {message}";
            Console.WriteLine(message);

            // A path with no directory part yields an empty string. In that case no directory is
            // created and the file is written relative to the current directory.
            var dirPath = Path.GetDirectoryName(_logPath) ?? "";
            lock (FileLocker)
            {
                // Creating the directory inside the lock stops concurrent writers from racing on
                // the first write. AppendAllText creates the file if it does not exist.
                if (dirPath.Length > 0 && !Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);

                File.AppendAllText(_logPath, message + "\r\n");
            }
        }

        protected void WriteMessage(LogLevel logLevel, Exception exception)
        {
            // A blank log path disables all output, including the console, because this check
            // comes before the console write.
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;

            WriteMessage(Sanitize(exception, true, true), logLevel);
        }

        protected void WriteMessage(LogLevel logLevel, string message, params object[] args)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;

            // Format is applied only when arguments are given. A message containing braces but
            // logged without arguments is written verbatim instead of throwing.
            var state = args == null || !args.Any() ? message : string.Format(message, args);
            state = "".PadRight(Depth * Indent, ' ') + state;

            WriteMessage(state, logLevel);
        }

        /// <summary>
        /// The message is formatted with the args, then followed by the exception's text on the next line.
        /// </summary>
        protected void WriteMessage(LogLevel logLevel, Exception exception, string message, params object[] args)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;

            var state = args == null || !args.Any() ? message : string.Format(message, args);
            // The exception text starts on a new line after the indented message, and its own
            // lines are not indented.
            state = "".PadRight(Depth * Indent, ' ') + state + (exception == null ? "" : Environment.NewLine + Sanitize(exception, true, true));

            WriteMessage(state, logLevel);
        }

        /// <summary>
        /// Produces the exception's type name, message and stack trace lines. Frames whose text
        /// starts with any of the interception and proxy prefixes listed below are dropped.
        /// </summary>
        private string Sanitize(Exception exception, bool includeInnerException = true, bool includeStackTrace = true)
        {
            var sb = new StringBuilder();
            sb.AppendLine(exception.GetType().Name);
            sb.AppendLine(exception.Message);
            if (exception.StackTrace != null && includeStackTrace)
                foreach (var line in exception.StackTrace
                    .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !x.StartsWith("   at Castle."))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Interception.DynamicProxyV2Wrapper.Intercept(IInvocation castleInvocation)"))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Logging.LogInterceptor.Intercept(IInvocation invocation)"))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Interception.InvocationOnProxy.CallTargetMethod()"))
                    .Where(x => !x.StartsWith("   at (Object , Object[] )"))
                    .Where(x => !x.StartsWith("   at Ninject.Extensions.Interception.Invocation.InvocationBase.Proceed()")))
                    sb.AppendLine(line);
            // Only one inner level is included, and without its stack trace. The recursive call
            // passes false for both options, so deeper inner exceptions are omitted.
            if (exception.InnerException != null && includeInnerException)
            {
                sb.AppendLine("Inner Exception:");
                sb.AppendLine(Sanitize(exception.InnerException, false, false));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the type name, then one line per public instance property declared on the
        /// object's own type. Each line is the name, padded to the longest name length plus two,
        /// followed by the value.
        /// </summary>
        private void WriteObject(object obj, Action<string> write)
        {
            // Any failure while dumping the object is swallowed, so logging an object never throws
            // to the caller.
            try
            {
                if (obj == null) return;

                var logNames = new List<string>();
                var logValues = new List<string>();

                logNames.Add("Type");
                logValues.Add(obj.GetType().Name);

                foreach (var propertyInfo in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    try
                    {
                        logNames.Add(propertyInfo.Name);

                        object objVal;
                        // Properties whose type code is Object are not read and get a placeholder
                        // instead. This covers classes and nullable types, but not primitives,
                        // strings, decimals or DateTime.
                        if (Type.GetTypeCode(propertyInfo.PropertyType) == TypeCode.Object)
                            objVal = "[sub-objects are not logged]";
                        else
                        {
                            var val = propertyInfo.GetValue(obj, null);
                            // Values of properties marked with PasswordPropertyText are masked as
                            // xxx, while a null value still shows as null.
                            objVal = propertyInfo.IsDefined(typeof(PasswordPropertyTextAttribute), false) ? val == null ? null : "xxx" : val;
                        }
                        logValues.Add(objVal == null ? "null" : objVal.ToString());
                    }
                    catch (Exception ex)
                    {
                        // A failing getter still adds a value entry. This keeps logNames and
                        // logValues the same length for the index loop below.
                        logValues.Add("ERROR!!" + ex.Message);
                    }
                }
                // The names always include the Type entry, so the list is never empty and Max
                // cannot throw.
                var indent = logNames.Max(x => x.Length) + 2;

                write(obj.GetType().Name);
                for (var i = 0; i < logNames.Count; i++)
                {
                    var name = logNames[i];
                    var value = logValues[i];
                    write(("   " + name + ":").PadRight(indent, ' ') + value);
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
