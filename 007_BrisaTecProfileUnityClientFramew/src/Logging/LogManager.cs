/*
 * Wraps log4net behind ILogManager: it builds a named logger that writes to a size-rolled file and
 * a coloured console, and filters each write against a cumulative flag mask held in LogLevel
 * before handing it to log4net. Setup must run first to fix the level and a writable log path.
 * Load then builds the appenders, either at construction or lazily on the first write that passes
 * the filter. Text messages are indented by a per-thread depth counter. Exceptions are rendered as
 * text with interception frames stripped. Plain objects are dumped one property per line through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    public class LogManager : ILogManager
    {
        private const string LogLevelCouldNotBeSet = "Log level could not be set to: {0}";
        private const string LogLevelUpdated = "Log level has been updated to {0}.";
        /// <summary>
        /// Static, so one lock serialises depth reads and writes across every instance, even though
        /// each instance has its own dictionary.
        /// </summary>
        private static readonly object DepthLocker = new object();
        /// <summary>
        /// Spaces per depth level: a thread at depth 2 gets its messages prefixed with 6 spaces.
        /// </summary>
        private const int Indent = 3;
        private const string ConversionPattern = "%date{yyyy-MM-dd HH:mm:ss.fff} [%thread] %-5level - %message%newline";
        /// <summary>
        /// Each mask ORs in the one before it, so Debug carries all five flags; this is the same
        /// shape SetLogLevel assigns to LogLevel.
        /// </summary>
        private const LogLevel Fatal = LogLevel.Fatal;
        private const LogLevel Error = Fatal | LogLevel.Error;
        private const LogLevel Warning = Error | LogLevel.Warning;
        private const LogLevel Info = Warning | LogLevel.Info;
        private const LogLevel Debug = Info | LogLevel.Debug;
        /// <summary>
        /// Static and shared by all instances, so Load in one instance waits for Load in any other.
        /// </summary>
        protected static object _lock = new object();
        protected bool _loaded;
        protected ILog _log;
        private string _loggerName;
        private string _logPath;
        /// <summary>
        /// Maps a managed thread id to that thread's indent depth; an entry is added the first time
        /// a thread reads or sets Depth, and nothing here removes one.
        /// </summary>
        private readonly Dictionary<int, int> _depthDictionary = new Dictionary<int, int>();

        /// <summary>
        /// For subclasses, which must call Setup themselves (optionally with a logger name) and
        /// then Load or rely on lazy loading.
        /// </summary>
        protected LogManager() { }

        public LogManager(string logLevelString, string logPath, bool initializeOnFirstWrite = false)
        {
            // A null logger name makes Load fall back to the entry assembly's name.
            Setup(logLevelString, logPath, null);
            if (!initializeOnFirstWrite)
                Load();
        }

        public void Shutdown()
        {
            // Shuts down the whole log4net repository, not just this logger; does nothing if Load
            // has not yet set _log.
            _log?.Logger.Repository.Shutdown();
        }

        /// <summary>
        /// Defaults match each other ("error" equals Fatal|Error); Setup overwrites both.
        /// </summary>
        public string LogLevelAsString { get; private set; } = "error";

        public LogLevel LogLevel { get; private set; } = LogLevel.Fatal | LogLevel.Error;

        /// <summary>
        /// Builds a console appender with one colour per log4net level, using the same line pattern
        /// as the file; options are activated only after all properties and mappings are set.
        /// </summary>
        private IAppender GetColoredConsoleLogger()
        {
            var pl = new PatternLayout { ConversionPattern = ConversionPattern };
            pl.ActivateOptions();

            var levelBlue = new ColoredConsoleAppender.LevelColors { Level = log4net.Core.Level.Fatal, ForeColor = ColoredConsoleAppender.Colors.Red, BackColor = ColoredConsoleAppender.Colors.White };
            var levelRed = new ColoredConsoleAppender.LevelColors { Level = log4net.Core.Level.Error, ForeColor = ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity };
            var levelYellow = new ColoredConsoleAppender.LevelColors { Level = log4net.Core.Level.Warn, ForeColor = ColoredConsoleAppender.Colors.Yellow};
            var levelCyan = new ColoredConsoleAppender.LevelColors { Level = log4net.Core.Level.Info, ForeColor = ColoredConsoleAppender.Colors.Cyan};
            var levelGreen = new ColoredConsoleAppender.LevelColors { Level = log4net.Core.Level.Debug, ForeColor = ColoredConsoleAppender.Colors.Green};

            var appender = new ColoredConsoleAppender {Layout = pl};
            appender.AddMapping(levelBlue);
            appender.AddMapping(levelRed);
            appender.AddMapping(levelYellow);
            appender.AddMapping(levelCyan);
            appender.AddMapping(levelGreen);
            appender.ActivateOptions();

            return appender;
        }

        /// <summary>
        /// Builds an appending file appender that rolls by size at 5MB, keeping up to 10 backups,
        /// while always writing to the same file name.
        /// </summary>
        private IAppender GetRollingFileLogger()
        {
            var pl = new PatternLayout { ConversionPattern = ConversionPattern };
            pl.ActivateOptions();

            var appender = new RollingFileAppender
            {
                File = string.Format(_logPath),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 10,
                MaximumFileSize = "5MB",
                StaticLogFileName = true,
                Layout = pl,
            };

            appender.ActivateOptions();
            return appender;
        }

        public string LogDirectory
        {
            // Reflects the path after Setup, which may have been moved to the temp fallback.
            get { return Path.GetDirectoryName(_logPath); }
        }

        public string LogFileNameAndPath
        {
            get { return _logPath; }
        }

        public int Depth
        {
            get
            {
                // The first read on a thread seeds it from the depth stored for managed thread id
                // 1, or 0 if none; e.g. if id 1 is at depth 2, a new thread starts at 2.
                lock (DepthLocker)
                {
                    if (_depthDictionary.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                        return _depthDictionary[Thread.CurrentThread.ManagedThreadId];

                    var parentDepth = _depthDictionary.ContainsKey(1) ? _depthDictionary[1] : 0;
                    _depthDictionary[Thread.CurrentThread.ManagedThreadId] = parentDepth;
                    return _depthDictionary[Thread.CurrentThread.ManagedThreadId];
                }
            }
            // Negative values are clamped, so decrementing from 0 stores 0, not -1.
            set { lock (DepthLocker) { _depthDictionary[Thread.CurrentThread.ManagedThreadId] = value < 0 ? 0 : value; } }
        }

        public void SetLogLevel(string logLevelString)
        {
            SetLogLevel(logLevelString, true);
        }

        /// <summary>
        /// All Write overloads only pick a level; filtering, lazy loading and formatting happen in
        /// WriteMessage.
        /// </summary>
        public virtual void WriteFatal(Exception exception) { WriteMessage(LogLevel.Fatal, exception); }
        public virtual void WriteFatal(string message, params object[] args) { WriteMessage(LogLevel.Fatal, message, args); }
        public virtual void WriteFatal(Exception exception, string message, params object[] args) { WriteMessage(LogLevel.Fatal, exception, message, args); }
        
        public virtual void WriteError(Exception exception) { WriteMessage(LogLevel.Error, exception); }
        public virtual void WriteError(string message, params object[] args) { WriteMessage(LogLevel.Error, message, args); }
        public virtual void WriteError(Exception exception, string message, params object[] args) { WriteMessage(LogLevel.Error, exception, message, args); }
        
        public virtual void WriteWarning(Exception exception) { WriteMessage(LogLevel.Warning, exception); }
        public virtual void WriteWarning(string message, params object[] args) { WriteMessage(LogLevel.Warning, message, args); }
        public virtual void WriteWarning(Exception exception, string message, params object[] args) { WriteMessage(LogLevel.Warning, exception, message, args); }
        
        public virtual void WriteInfo(Exception exception) { WriteMessage(LogLevel.Info, exception); }
        public virtual void WriteInfo(string message, params object[] args) { WriteMessage(LogLevel.Info, message, args); }
        public virtual void WriteInfo(Exception exception, string message, params object[] args) { WriteMessage(LogLevel.Info, exception, message, args); }

        public virtual void WriteDebug(Exception exception) { WriteMessage(LogLevel.Debug, exception); }
        public virtual void WriteDebug(string message, params object[] args) { WriteMessage(LogLevel.Debug, message, args); }
        public virtual void WriteDebug(Exception exception, string message, params object[] args) { WriteMessage(LogLevel.Debug, exception, message, args); }

        public void WriteDebug(object obj)
        {
            // The flag test comes before WriteObject so that reflection is skipped when Debug is
            // filtered out; each dumped line then goes through the string overload of WriteMessage
            // and is indented.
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

        public void WriteError(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Error))
            {
                WriteObject(obj, x => { WriteMessage(LogLevel.Error, x); });
            }
        }

        public void SetLogLevel(string logLevelString, bool logChange)
        {
            var logLevel = LogLevel.Info;
            // Trims and parses case-insensitively; a parse failure logs an error and keeps the
            // current level. A null string throws on Trim. Enum.TryParse also accepts numbers and
            // comma-separated names, and any parsed value that matches no case below reaches
            // default and throws.
            if (!Enum.TryParse(logLevelString.Trim(), true, out logLevel))
            {
                WriteError(string.Format(LogLevelCouldNotBeSet, logLevelString));
                return;
            }
            
            switch (logLevel)
            {
            case LogLevel.Fatal:
                // Each case returns early if the mask is already set, so no change message is
                // written and LogLevelAsString is left as it was.
                if (LogLevel == (LogLevel.Fatal)) return;
                LogLevel = LogLevel.Fatal;
                LogLevelAsString = "fatal"; break;
            case LogLevel.Error:
                if (LogLevel == (LogLevel.Fatal | LogLevel.Error)) return;
                LogLevel = LogLevel.Fatal | LogLevel.Error;
                LogLevelAsString = "error"; break;
            case LogLevel.Warning:
                if (LogLevel == (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning)) return;
                // Example: "Warning" sets Fatal|Error|Warning and "warning", after which Info and
                // Debug writes are dropped.
                LogLevel = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning;
                LogLevelAsString = "warning"; break;
            case LogLevel.Info:
                if (LogLevel == (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info)) return;
                LogLevel = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info;
                LogLevelAsString = "info"; break;
            case LogLevel.Debug:
                if (LogLevel == (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug)) return;
                LogLevel = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug;
                LogLevelAsString = "debug"; break;
            default:
                throw new ArgumentOutOfRangeException();
            }

            // Let's log all changes to our log level
            if (logChange) WriteDebug(string.Format(LogLevelUpdated, LogLevelAsString));
        }

        /// <summary>
        /// Assigns LogLevelAsString before parsing, so after a failed parse, or a parse that leaves
        /// the mask unchanged, it holds the caller's raw text. An empty level string leaves it
        /// empty, and Load then throws.
        /// </summary>
        protected void Setup(string logLevelString, string logPath, string loggerName)
        {
            LogLevelAsString = logLevelString;
            SetLogLevel(LogLevelAsString, false);

            try
            {
                // Probes writability by creating and deleting an empty GUID-named file. Any
                // failure moves the log into %temp%\ProfileUnity under the same file name. For
                // example, a bare name like "app.log" has an empty directory, CreateDirectory
                // throws, and the log goes to temp.
                var directory = Path.GetDirectoryName(logPath);
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

                var tempFile = Path.Combine(directory, Guid.NewGuid().ToString());
                File.WriteAllText(tempFile, "");
                File.Delete(tempFile);
            }
            catch (Exception)
            {
                var fileName = Path.GetFileName(logPath);
                logPath = Path.Combine(Environment.ExpandEnvironmentVariables("%temp%\\ProfileUnity"), fileName);
            }

            _logPath = logPath;
            _loggerName = loggerName;
        }

        /// <summary>
        /// Double-guarded by the static lock and _loaded. Because _loaded is set before the
        /// appenders are built, later calls return at once even if what follows throws.
        /// </summary>
        protected void Load()
        {
            lock (_lock)
            {
                if (_loaded) return;
                
                if (string.IsNullOrEmpty(LogLevelAsString) || string.IsNullOrEmpty(_logPath))
                    throw new ArgumentException("_logLevelString & _logPath must not be null");

                _loaded = true;

                // Logger name precedence: the explicit name from Setup, then the entry assembly's
                // name, then "default" when there is no entry assembly.
                var entryAssembly = Assembly.GetEntryAssembly() == null ? "default" : Assembly.GetEntryAssembly().GetName().Name;
                var log4NetHierarchy = (Hierarchy)log4net.LogManager.GetRepository();
                var loggerName = _loggerName ?? entryAssembly;
                var customerLogger = (Logger)log4NetHierarchy.GetLogger(loggerName);
                customerLogger.AddAppender(GetRollingFileLogger());
                try
                {
                    customerLogger.AddAppender(GetColoredConsoleLogger());
                }
                catch (IOException)
                {
                    // A program whose output is closed (started by a parent that has ended) has
                    // no console to write to; the file still gets the log.
                }
                log4NetHierarchy.Configured = true;
                // Fetched by the same name, so this ILog wraps the logger that just received the
                // appenders.
                _log = log4net.LogManager.GetLogger(loggerName);
                WriteHeader();
            }
        }

        /// <summary>
        /// A no-op hook called once at the end of Load while _lock is held. Since _loaded and _log
        /// are already set, writes made by an override do not re-enter Load.
        /// </summary>
        protected virtual void WriteHeader()
        { }

        /// <summary>
        /// Filtering happens before loading, so suppressed messages never trigger Load. The level
        /// must be one flag: a combined value that passes HasFlag reaches default and throws.
        /// </summary>
        protected void WriteMessage(LogLevel logLevel, Exception exception)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;
            if (!_loaded || _log == null) Load();

            switch (logLevel)
            {
            case LogLevel.Fatal:
                // Logs the Sanitize text rather than the exception object, so log4net's own
                // exception rendering is not used here.
                _log.Fatal(Sanitize(exception));
                break;
            case LogLevel.Error:
                _log.Error(Sanitize(exception));
                break;
            case LogLevel.Warning:
                _log.Warn(Sanitize(exception));
                break;
            case LogLevel.Info:
                _log.Info(Sanitize(exception));
                break;
            case LogLevel.Debug:
                _log.Debug(Sanitize(exception));
                break;
            default:
                throw new ArgumentOutOfRangeException("logLevel");
            }
        }

        protected void WriteMessage(LogLevel logLevel, string message, params object[] args)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;
            if (!_loaded || _log == null) Load();

            // string.Format runs only when args are given, so with no args a message like "{x}" is
            // logged as written.
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            // Reading Depth here also registers the calling thread in the depth dictionary.
            text = "".PadRight(Depth * Indent, ' ') + text;

            switch (logLevel)
            {
            case LogLevel.Fatal:
                _log.Fatal(text);
                break;
            case LogLevel.Error:
                _log.Error(text);
                break;
            case LogLevel.Warning:
                _log.Warn(text);
                break;
            case LogLevel.Info:
                _log.Info(text);
                break;
            case LogLevel.Debug:
                _log.Debug(text);
                break;
            default:
                throw new ArgumentOutOfRangeException("logLevel");
            }
        }

        protected void WriteMessage(LogLevel logLevel, Exception exception, string message, params object[] args)
        {
            if (_logPath.IsNullOrWhiteSpace()) return;
            if (!LogLevel.HasFlag(logLevel)) return;
            if (!_loaded || _log == null) Load();

            // With no args the message is used verbatim, as in the overload without an exception.
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            // //see if we are in a 'depth' situation
            text = "".PadRight(Depth * Indent, ' ') + text;

            // Unlike the exception-only overload, the raw exception goes to log4net, which renders
            // its full stack and all inner exceptions.
            switch (logLevel)
            {
            case LogLevel.Fatal:
                _log.Fatal(text, exception);
                break;
            case LogLevel.Error:
                _log.Error(text, exception);
                break;
            case LogLevel.Warning:
                _log.Warn(text, exception);
                break;
            case LogLevel.Info:
                _log.Info(text, exception);
                break;
            case LogLevel.Debug:
                _log.Debug(text, exception);
                break;
            default:
                throw new ArgumentOutOfRangeException("logLevel");
            }
        }

        /// <summary>
        /// Emits the type name, the message, and the stack trace split on "\r\n", with interception
        /// and proxy frames removed by prefix.
        /// </summary>
        private string Sanitize(Exception exception, bool includeInnerException = true, bool includeStackTrace = true)
        {
            var text = new StringBuilder();

            text.AppendLine(exception.GetType().Name);
            text.AppendLine(exception.Message);

            if (exception.StackTrace != null & includeStackTrace)
            {
                foreach (var line in exception.StackTrace.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !x.StartsWith("   at Castle."))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Interception.DynamicProxyV2Wrapper.Intercept(IInvocation castleInvocation)"))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Logging.LogInterceptor.Intercept(IInvocation invocation)"))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Interception.InvocationOnProxy.CallTargetMethod()"))
                    .Where(x => !x.StartsWith("   at (Object , Object[] )"))
                    .Where(x => !x.StartsWith("   at Ninject.Extensions.Interception.Invocation.InvocationBase.Proceed()")))
                {
                    text.AppendLine(line);
                }
            }

            if (exception.InnerException != null & includeInnerException)
            {
                text.AppendLine("Inner Exception:");
                // The recursive call passes false for both flags, so the inner exception shows
                // only its type and message; its stack and any deeper inner exceptions are
                // omitted.
                text.AppendLine(Sanitize(exception.InnerException, false, false));
            }

            return text.ToString();
        }

        private void WriteObject(object obj, Action<string> write)
        {
            try
            {
                if (obj == null) return;
                
                var col1 = new List<string> {"Type"};
                var col2 = new List<string> {obj.GetType().Name};

                // Only public instance properties declared on the runtime type itself are listed;
                // inherited ones are not.
                foreach (var x in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    try
                    {
                        col1.Add(x.Name);
                        object value;
                        // A TypeCode of Object covers classes, structs and nullables (an int?
                        // property is not read), while enums report their underlying code and
                        // print their names.
                        if (Type.GetTypeCode(x.PropertyType) == TypeCode.Object)
                        {
                            value = "[sub-objects are not logged]";
                        }
                        else
                        {
                            var propertyValue = x.GetValue(obj, null);
                            // Properties marked PasswordPropertyText show "xxx" when set and
                            // "null" otherwise.
                            value = !Attribute.IsDefined(x, typeof(PasswordPropertyTextAttribute), false)
                                ? propertyValue
                                : propertyValue != null
                                    ? "xxx"
                                    : null;
                        }
                        col2.Add(value == null ? "null" : value.ToString());
                    }
                    catch (Exception exception)
                    {
                        // col1 already has the name, so adding the error text here keeps the two
                        // lists paired by index; e.g. an indexer fails GetValue with no index and
                        // shows "ERROR!!" plus the message.
                        col2.Add("ERROR!!" + exception.Message);
                    }
                }

                var padding = col1.Max(x => x.Length) + 2;
                // The type name is written as a header line, and then again as the first "Type"
                // row.
                write.Invoke(obj.GetType().Name);
                for (var i = 0; i < col1.Count; i++)
                    write.Invoke(("   " + col1[i] + ":").PadRight(padding, ' ') + col2[i]);
            }
            catch
            { /* let's not throw a real error for logging */ }
        }

        public void LogMessage(LogLevel logLevel, string message)
        {
            // Passes no args, so the message is never run through string.Format.
            WriteMessage(logLevel, message);
        }

        public void LogException(LogLevel logLevel, string message, Exception exception)
        {
            WriteMessage(logLevel, exception, message);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Asks log4net's logger rather than the LogLevel mask that the Write methods filter
            // by, and needs Load to have set _log. Unknown values fall back to the Debug check.
            switch (logLevel)
            {
                case LogLevel.Fatal: return _log.IsFatalEnabled;
                case LogLevel.Error: return _log.IsErrorEnabled;
                case LogLevel.Warning: return _log.IsWarnEnabled;
                case LogLevel.Info: return _log.IsInfoEnabled;
                case LogLevel.Debug: return _log.IsDebugEnabled;
                default: return _log.IsDebugEnabled;
            }
        }

        public void Flush()
        {
            // Only appenders derived from BufferingAppenderSkeleton are flushed; the file and
            // console appenders added in Load are not of that kind.
            var logger = _log.Logger as log4net.Repository.Hierarchy.Logger;
            if (logger != null)
            {
                foreach (var appender in logger.Appenders)
                {
                    var bufferAppender = appender as BufferingAppenderSkeleton;
                    if (bufferAppender != null)
                    {
                        bufferAppender.Flush();
                    }
                }
            }
        }
    }
}
