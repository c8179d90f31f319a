/*
 * Writes timestamped log lines to both the console and an appended file, filtering each write
 * against a cumulative set of severity flags. Every public Write method funnels into a
 * WriteMessage overload that checks the path and flag, formats the text and indents it by a
 * per-thread depth. That overload then calls WriteMessage(string, LogLevel), which adds the time,
 * thread id and level, and appends under a static lock. The constructor sets the level once from a
 * string through Setup, and SetLogLevel can change it later. Object overloads expand an object
 * into one line per property, and Sanitize flattens exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Sys;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.AppV.Framework.Logging
{
    /// <summary>
    ///     Logging Implementation
    /// </summary>
    public class LogManager : ILogManager
    {
        #region Constants

        /// <summary>
        /// Format strings that SetLogLevel fills with the new level name or with the rejected
        /// input.
        /// </summary>
        private const string LogLevelCouldNotBeSet = "Log level could not be set to: {0}";
        private const string LogLevelUpdated = "Log level has been updated to {0}.";
        /// <summary>
        /// Spaces added per depth step; a Depth of 2 indents a message by 6 spaces.
        /// </summary>
        private const int Indent = 3;
        private const string ConversionPattern = @"%date{yyyy-MM-dd HH:mm:ss.fff} [%thread] %-5level - %message%newline";
        /// <summary>
        /// Cumulative masks, each holding its own flag and every more severe one, the same
        /// combinations SetLogLevel assigns; for example Warning is 1|2|4 = 7.
        /// </summary>
        private const LogLevel Fatal = LogLevel.Fatal;
        private const LogLevel Error = LogLevel.Fatal | LogLevel.Error;
        private const LogLevel Warning = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning;
        private const LogLevel Info = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info;
        private const LogLevel Debug = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug;

        #endregion

        #region Member varibles

        /// <summary>
        /// Both locks are static, so every LogManager instance in the process shares them, and
        /// FileLocker serializes appends even across instances writing the same path.
        /// </summary>
        private static readonly object DepthLocker = new object();
        private static readonly object FileLocker = new object();
        private bool _loaded;
        private string _loggerName;
        private string _logPath;
        /// <summary>
        /// Maps a managed thread id to that thread's indent depth; it is read and written only
        /// under DepthLocker.
        /// </summary>
        private readonly Dictionary<int, int> _depthDictionary = new Dictionary<int, int>();

        #endregion

        #region Properties

        /// <summary>
        ///     Holds the loglevel as a readable string.
        /// </summary>
        public string LogLevelAsString { get; private set; } = "error";

        /// <summary>
        ///     Holds the loglevel as a fomartted flag type.
        /// </summary>
        public LogLevel LogLevel { get; private set; } = LogLevel.Fatal | LogLevel.Error;

        #endregion

        #region Constructores

        /// <summary>
        ///     Empty constructor.
        /// </summary>
        protected LogManager() { }

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="logLevelString">This holds the logLevel.</param>
        /// <param name="logPath">This holds the logPath.</param>
        /// <param name="initializeOnFirstWrite">Only create the file on first write (default false)</param>
        public LogManager(string logLevelString, string logPath, bool initializeOnFirstWrite = false)
        {
            // The level is parsed first, with change logging off, and the path is stored
            // afterwards. No file is created here; the first append creates it.
            Setup(logLevelString, logPath, null);
        }

        #endregion

        /// <summary>
        /// Null when _logPath is null, and an empty string when the path is a bare file name.
        /// </summary>
        public string LogDirectory => Path.GetDirectoryName(_logPath);

        /// <summary>
        /// Indent level for the calling thread only, so nested calls on different threads do not
        /// shift each other's output.
        /// </summary>
        public int Depth
        {
            get
            {
                lock (DepthLocker)
                {
                    if (_depthDictionary.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    {
                        return _depthDictionary[Thread.CurrentThread.ManagedThreadId];
                    }
                    else
                    {
                        // A thread seen for the first time starts at the depth stored for managed
                        // thread id 1, or 0 if there is none, and keeps its own copy. Example:
                        // thread 1 is at depth 2, so new thread 7 reads 2 and then changes
                        // independently.
                        var lastDepth = _depthDictionary.ContainsKey(1) ? _depthDictionary[1] : 0;
                        _depthDictionary[Thread.CurrentThread.ManagedThreadId] = lastDepth;
                        return _depthDictionary[Thread.CurrentThread.ManagedThreadId];
                    }
                }
            }
            set
            {
                lock (DepthLocker)
                {
                    // Negative values are clamped to 0, because a negative Depth * Indent would
                    // make PadRight throw ArgumentOutOfRangeException.
                    _depthDictionary[Thread.CurrentThread.ManagedThreadId] = value < 0 ? 0 : value;
                }
            }
        }

        #region LogManager Helpers

        /// <summary>
        ///     Sets the LogLevel - Default Behaviour.
        /// </summary>
        public void SetLogLevel(string logLevelString)
        {
            // The change line is written at Debug, so it appears only when the new level includes
            // Debug.
            SetLogLevel(logLevelString, true);
        }

        /// <summary>
        /// These overloads pass a single flag, and WriteMessage drops the call unless the current
        /// cumulative LogLevel contains it; for example, WriteInfo under warning (7) writes
        /// nothing.
        /// </summary>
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
        /// The flag is checked before WriteObject, so reflection over the object runs only when the
        /// lines would be kept. Each line goes through WriteMessage without args, so braces in
        /// property values are written as they are.
        /// </summary>
        public void WriteDebug(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Debug))
            {
                WriteObject(obj, (x) => WriteMessage(LogLevel.Debug, x));
            }
        }

        public void WriteInfo(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Info))
            {
                WriteObject(obj, (x) => WriteMessage(LogLevel.Info, x));
            }
        }

        public void WriteError(object obj)
        {
            if (LogLevel.HasFlag(LogLevel.Error))
            {
                WriteObject(obj, (x) => WriteMessage(LogLevel.Error, x));
            }
        }

        /// <summary>
        ///     Sets the LogLevel - Optional behaviour would be to disable logging of state change.
        /// </summary>
        public void SetLogLevel(string logLevelString, bool logChange)
        {
            LogLevel logLevel;
            // Parsing ignores case and surrounding spaces, so " Debug " selects debug. Input that
            // parses to a combined value, such as "3" or "fatal,error", matches no case and
            // reaches the throw. Text that does not parse only writes an error line and leaves the
            // level unchanged.
            if (Enum.TryParse(logLevelString.Trim(), true, out logLevel))
            {
                switch (logLevel)
                {
                    case LogLevel.Fatal:
                        // Each case returns early when that level is already in effect, so no
                        // change line is written and LogLevelAsString keeps its previous text.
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
                        if (LogLevel == (LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug)) return;
                        LogLevel = LogLevel.Fatal | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug;
                        LogLevelAsString = "debug";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Log user action
                if (logChange) WriteDebug(string.Format(LogLevelUpdated, LogLevelAsString));
            }
            else
            {
                // Log issue
                WriteError(string.Format(LogLevelCouldNotBeSet, logLevelString));
            }
        }

        protected void Setup(string logLevelString, string logPath, string loggerName)
        {
            // The raw string is stored before parsing. If it parses to the level already in effect
            // (error by default), SetLogLevel returns early and this raw text, for example
            // "Error", remains as LogLevelAsString.
            LogLevelAsString = logLevelString;
            SetLogLevel(LogLevelAsString, false);
            _logPath = logPath;
            _loggerName = loggerName;
        }

        /// <summary>
        ///     Write Header Information.
        /// </summary>
        protected virtual void WriteHeader()
        {
        }

        /// <summary>
        /// Final sink shared by all overloads. The &gt; test compares raw flag values with the
        /// cumulative mask: under info (15), a Debug (16) message is skipped while Warning (4)
        /// passes.
        /// </summary>
        protected void WriteMessage(string message, LogLevel logLevel)
        {
            // Should we invoke our logger
            if (logLevel > LogLevel) return;

            // Time stamp message
            message = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {logLevel.ToString().ToUpperInvariant()} - {message}";

            // Write message to console
            Console.WriteLine(message);

            // Write message to log file
            lock (FileLocker)
            {
                // The directory is checked and created on every write, so it is recreated if it
                // disappears while running; AppendAllText creates the file itself.
                var path = Path.GetDirectoryName(_logPath) ?? "";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Lines always end in \r\n, whatever the platform.
                File.AppendAllText(_logPath, message + "\r\n");
            }
        }

        /// <summary>
        /// Exception-only writes are not indented by Depth, unlike the message overloads.
        /// </summary>
        protected void WriteMessage(LogLevel logLevel, Exception exception)
        {
            //If there is no log path, return.
            if (_logPath.IsNullOrWhiteSpace()) return;
            //If the current log level does not have the requested flag, return.
            if (!LogLevel.HasFlag(logLevel)) return;

            WriteMessage(Sanitize(exception, true, true), logLevel);
        }

        protected void WriteMessage(LogLevel logLevel, string message, params object[] args)
        {
            //If there is no log path, return.
            if (_logPath.IsNullOrWhiteSpace()) return;
            //If the current log level does not have the requested flag, return.
            if (!LogLevel.HasFlag(logLevel)) return;

            // Format message
            var outputMessage = args == null || args.Length == 0 ? message : string.Format(message, args);
            // Args are formatted only when present, so a message with literal braces and no args
            // is written verbatim, while mismatched braces with args make string.Format throw
            // FormatException. Reading Depth also registers the calling thread in the depth table.
            outputMessage = "".PadRight(Depth * Indent, ' ') + outputMessage;

            // Send to writer
            WriteMessage(outputMessage, logLevel);
        }

        /// <summary>
        /// The indented, formatted message is written followed by the exception details.
        /// </summary>
        protected void WriteMessage(LogLevel logLevel, Exception exception, string message, params object[] args)
        {
            //If there is no log path, return.
            if (_logPath.IsNullOrWhiteSpace()) return;
            //If the current log level does not have the requested flag, return.
            if (!LogLevel.HasFlag(logLevel)) return;

            var outputMessage = args == null || args.Length == 0 ? message : string.Format(message, args);
            // The exception text starts on a new line after the indented message; a null exception
            // leaves just the message.
            message = "".PadRight(Depth * Indent, ' ') + outputMessage + (exception == null ? "" : Environment.NewLine + Sanitize(exception, true, true));
            WriteMessage(message, logLevel);
        }

        #endregion

        /// <summary>
        /// Flattens an exception into its type name, its message and the stack frames that do not
        /// start with the listed interception prefixes. The inner exception goes only one level
        /// deep, because the recursive call turns off both inner exceptions and stack traces. For a
        /// chain A to B to C, the output shows B's type and message but nothing of C.
        /// </summary>
        private string Sanitize(Exception exception, bool includeInnerException = true, bool includeStackTrace = true)
        {
            var sb = new StringBuilder();
            sb.AppendLine(exception.GetType().Name);
            sb.AppendLine(exception.Message);
            // The & operator evaluates both sides. An exception that was created but never thrown
            // has a null StackTrace, so its frame list is skipped.
            if (exception.StackTrace != null & includeStackTrace)
            {
                
                // Frames are split on \r\n only, and the filter prefixes include the three-space "
                // at " indent that .NET stack trace lines carry.
                foreach (var stackTrace in exception.StackTrace.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !x.StartsWith("   at Castle."))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Interception.DynamicProxyV2Wrapper.Intercept(IInvocation castleInvocation)"))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Logging.LogInterceptor.Intercept(IInvocation invocation)"))
                    .Where(x => !x.StartsWith("   at BrisaTec.ProfileUnity.Client.Framework.Interception.InvocationOnProxy.CallTargetMethod()"))
                    .Where(x => !x.StartsWith("   at (Object , Object[] )"))
                    .Where(x => !x.StartsWith("   at Ninject.Extensions.Interception.Invocation.InvocationBase.Proceed()")))
                {
                    sb.AppendLine(stackTrace);
                }
            }   
            if (exception.InnerException != null & includeInnerException)
            {
                sb.AppendLine("Inner Exception:");
                sb.AppendLine(Sanitize(exception.InnerException, false, false));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Collects names and values in parallel lists, writes the type name, then writes one
        /// aligned line per entry. Any exception outside a single property read is swallowed, and
        /// no further lines are written.
        /// </summary>
        private void WriteObject(object obj, Action<string> write)
        {
            try
            {
                //If object is null, return.
                if (obj == null) return;

                // Lets build up an array of propertyies and values
                var name2 = new List<string>();
                var value = new List<string>();
                name2.Add("Type");
                value.Add(obj.GetType().Name);

                // DeclaredOnly limits output to properties declared on the runtime type itself, so
                // inherited public properties are left out.
                foreach (var property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // The name is added before the value is read, and the catch adds a value too,
                    // so both lists stay the same length even when a getter throws.
                    try
                    {
                        // Add property name
                        name2.Add(property.Name);

                        // Add property value, masking password properties
                        object propertyValue;
                        // Properties whose TypeCode is Object are not read at all; that covers
                        // classes, most structs and Nullable types. Strings, enums and primitives
                        // are read.
                        if (Type.GetTypeCode(property.PropertyType) == TypeCode.Object)
                        {
                            propertyValue = "[sub-objects are not logged]";
                        }
                        else
                        {
                            var rawValue = property.GetValue(obj, null);
                            // Properties marked with PasswordPropertyTextAttribute show "xxx" when
                            // set and null when unset, so their real value is not written.
                            propertyValue = !Attribute.IsDefined(property, typeof(PasswordPropertyTextAttribute), false) ? rawValue : rawValue != null ? "xxx" : null;
                        }
                        value.Add(propertyValue == null ? "null" : propertyValue.ToString());
                    }
                    catch (Exception exception)
                    {
                        value.Add("ERROR!!" + exception.Message);
                    }
                }

                // Get the longest item in the array
                var maxLengthInArray = name2.Max(x => x.Length) + 2;

                // Invoke action
                write(obj.GetType().Name);
                // Column width is the longest name plus 2; with the names Type and Password the
                // width is 10, so "Type:" is padded to 10 characters before its value.
                for (var i = 0; i < name2.Count; i++)
                {
                    // Get name and value
                    var prefix = name2[i];
                    var data = value[i];

                    // Write string
                    write("   " + (prefix + ":").PadRight(maxLengthInArray, ' ') + data);
                }
            }
            catch { }
        }

        #region Member functions

        /// <summary>
        /// Passes no args, so the message is written without string.Format; level filtering and
        /// depth indenting still apply.
        /// </summary>
        public void LogMessage(LogLevel logLevel, string message)
        {
            // Write message
            WriteMessage(logLevel, message);
        }

        /// <summary>
        /// Works like LogMessage with the exception details appended; a null exception writes only
        /// the message.
        /// </summary>
        public void LogException(LogLevel logLevel, string message, Exception exception)
        {
            // Write message
            WriteMessage(logLevel, exception, message);
        }

        #endregion
    }
}
