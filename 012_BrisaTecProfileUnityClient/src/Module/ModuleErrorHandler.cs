/*
 * Collects errors that module code chose to survive and reports them at the end through the
 * Windows event log and, depending on log level and settings, through message boxes. The Handle
 * overloads run a module's work and, when error suppression is enabled, record the exception in a
 * static, lock-guarded collection instead of letting it propagate. AddHandledModuleError lets
 * other code record errors directly. DisplayErrors later writes every recorded error to the
 * Application log, lists the errors in a debug message box when debug logging is on, and shows a
 * portability warning when such an error exists. The two LogToEventLog methods write single
 * entries on demand.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module
{
    using Module = BrisaTec.ProfileUnity.Client.Model.Module;

    internal class ModuleErrorHandler : IModuleErrorHandler
    {
        internal const string HandledErrorMessage =
            "An otherwise fatal error has been caught (processing will continue).  The error was:";

        private const string PortabilityErrorMessage =
            "There was a problem restoring part of your profile from your Portability archive.  This archive will not be saved again at logoff until the restore failure has been corrected by your Administrator.";

        private const string Source = "ProfileUnity Client.Net";
        private const string Log = "Application";

        /// <summary>
        /// Because the collection is static, errors recorded through any instance or through
        /// AddHandledModuleError land in one list; nothing in this class removes entries, so each
        /// DisplayErrors call reports everything recorded so far in the process.
        /// </summary>
        private static readonly Collection<ModuleError> ErrorCollection = new Collection<ModuleError>();
        /// <summary>
        /// Guards ErrorCollection both for adds and for the whole of DisplayErrors, so an error
        /// cannot be added while the list is being enumerated.
        /// </summary>
        private static readonly object Locker = new object();

        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IPhotonAgentService _photonAgentService;

        public ModuleErrorHandler(ILogManager logManager, ISettingsManager settingsManager,
            BrisaTec.ProfileUnity.Client.Common.Services.IPhotonAgentService photonAgentService)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _photonAgentService = photonAgentService;
        }

        /// <summary>
        /// Returns true when an exception was swallowed and false when the action completed; with
        /// SuppressErrors off, the bare throw rethrows the exception unchanged and keeps its stack
        /// trace.
        /// </summary>
        public bool Handle(Module module, Action action)
        {
            try
            {
                action.Invoke();
                return false;
            }
            catch (Exception e)
            {
                if (!_settingsManager.SuppressErrors)
                    throw;

                AddHandledModuleError(module, e);
                _logManager.WriteError(HandledErrorMessage);
                _logManager.WriteError(e);
                return true;
            }
        }

        /// <summary>
        /// Works like the Action overload, but a swallowed exception yields default(T), for example
        /// null or 0, so callers cannot tell it apart from a real default result.
        /// </summary>
        public T Handle<T>(Module module, Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception e)
            {
                if (!_settingsManager.SuppressErrors)
                    throw;

                AddHandledModuleError(module, e);
                _logManager.WriteError(HandledErrorMessage);
                _logManager.WriteError(e);
                return default(T);
            }
        }

        [Log(Level = MessageLevel.Info)]
        public virtual void DisplayErrors()
        {
            lock (Locker)
            {
                var executingAssembly = Assembly.GetExecutingAssembly();
                // First throws if the assembly carries no informational-version attribute, and
                // this runs before the empty-collection check below.
                var informationalVersionAttribute =
                    executingAssembly.GetCustomAttributes(true)
                        .OfType<AssemblyInformationalVersionAttribute>()
                        .First();
                var informationalVersion = informationalVersionAttribute.InformationalVersion;

                var title = Source + " Error " + informationalVersion;

                if (ErrorCollection.Count == 0)
                {
                    _logManager.WriteInfo("ErrorDictionary.Count == 0, nothing to display");
                    return;
                }

                try
                {
                    _logManager.WriteInfo("writing errors to the event log Application - " + Source);

                    // A missing source is registered under the Application log; any failure here
                    // or while writing entries is logged as a warning, and the rest of the method
                    // still runs.
                    if (!EventLog.SourceExists(Source))
                        EventLog.CreateEventSource(Source, Log);

                    foreach (var moduleError in ErrorCollection)
                    {
                        var sb = new StringBuilder();
                        sb.AppendLine(title);
                        sb.AppendLine("user:        " + Environment.UserDomainName + "\\" + Environment.UserName);
                        sb.AppendLine("machine:     " + Environment.MachineName);
                        sb.AppendLine("module:      " + moduleError.Module);
                        // Portability errors add the fixed restore message plus the Arg recorded
                        // with the error, shown as the archive UID.
                        if (moduleError.Module == Module.PortabilitySettings)
                            sb.AppendLine(
                                $"message:     {PortabilityErrorMessage}  Portability Archive UID: '{moduleError.Arg}'");
                        sb.AppendLine("error:       " + moduleError.Exception.GetType().Name + " " +
                                      moduleError.Exception.Message);
                        sb.AppendLine("stack trace: " + moduleError.Exception.StackTrace);
                        EventLog.WriteEntry(Source, sb.ToString(), EventLogEntryType.Error);
                    }
                }
                catch (Exception e)
                {
                    _logManager.WriteWarning("unable to write to event log because " + e.GetType().Name + " " +
                                             e.Message);
                }

                _logManager.WriteDebug("checking if PhotonAgent is installed");
                var photonAgentInstalled = _photonAgentService.IsInstalled();
                _logManager.WriteDebug($"photonAgentInstalled : {photonAgentInstalled}");

                // LogLevel is treated as a flag set, so the debug box appears whenever the Debug
                // bit is set, whatever other bits are present.
                if (((MessageLevel)_logManager.LogLevel & MessageLevel.Debug) == MessageLevel.Debug)
                {
                    _logManager.WriteInfo("in debug mode, will display all errors");
                    var message = new StringBuilder();

                    var i = 0;
                    foreach (var moduleError in ErrorCollection)
                    {
                        i++;
                        message.AppendLine("* " + moduleError.Module + " - " + moduleError.Exception.GetType().Name +
                                           " - " + moduleError.Exception.Message);
                        // The count is checked after appending, so at most 11 errors are listed;
                        // with 11 or more errors, the note "max errors exceeded!" follows the
                        // eleventh.
                        if (i > 10)
                        {
                            message.AppendLine("max errors exceeded!");
                            break;
                        }
                    }

                    if (photonAgentInstalled)
                    {
                        _logManager.WriteInfo("photon agent detected, will not show debug error message box");
                    }
                    else
                    {
                        // Task.Run keeps the modal box off this thread, so DisplayErrors does not
                        // wait for the user and the lock is released straight away; the TopMost
                        // owner form keeps the box above other windows.
                        Task.Run(() => System.Windows.Forms.MessageBox.Show(new Form { TopMost = true }, message.ToString(), title + " (Debug Mode)",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error));
                    }
                }

                // The portability box below needs three things: DisplaySuppressedErrors on, no
                // agent installed and at least one recorded portability error.
                if (!_settingsManager.DisplaySuppressedErrors)
                {
                    _logManager.WriteDebug("_settingsManager.DisplaySuppressedErrors == false, will not display");
                    return;
                }

                if (photonAgentInstalled)
                {
                    _logManager.WriteInfo("photon agent detected, will not show portability error message box");
                    return;
                }

                _logManager.WriteInfo("photon agent not detected, will display any portability error");

                if (!ErrorCollection.Any(x => x.Module == Module.PortabilitySettings))
                    return;

                Task.Run(() => System.Windows.Forms.MessageBox.Show(new Form { TopMost = true }, PortabilityErrorMessage, title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Unlike DisplayErrors, this writes under the caller's source name, creates that source
        /// under the Application log when it is missing, and lets any event-log exception reach the
        /// caller.
        /// </summary>
        public void LogToEventLog(string messageToLog, string sourceTitle,
            EventLogEntryType entryType = EventLogEntryType.Error)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var informationalVersionAttribute =
                executingAssembly.GetCustomAttributes(true)
                    .OfType<AssemblyInformationalVersionAttribute>()
                    .First();
            var informationalVersion = informationalVersionAttribute.InformationalVersion;

            var title = sourceTitle + " " + informationalVersion;

            _logManager.WriteInfo("Writing to event log: " + Log + "." + sourceTitle + ". message: " + messageToLog);

            var sb = new StringBuilder();
            sb.AppendLine(title);
            sb.AppendLine("user:        " + Environment.UserDomainName + "\\" + Environment.UserName);
            sb.AppendLine("machine:     " + Environment.MachineName);
            sb.AppendLine("message:     " + messageToLog);
            if (!EventLog.SourceExists(sourceTitle))
                EventLog.CreateEventSource(sourceTitle, Log);
            EventLog.WriteEntry(sourceTitle, sb.ToString(), entryType);
        }

        /// <summary>
        /// Writes one single-line entry under the fixed source, joining version, user, machine and
        /// message with spaces; event-log exceptions propagate to the caller.
        /// </summary>
        public void LogSimpleToEventLog(string messageToLog,
            EventLogEntryType entryType = EventLogEntryType.Error)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var informationalVersionAttribute =
                executingAssembly.GetCustomAttributes(true)
                    .OfType<AssemblyInformationalVersionAttribute>()
                    .First();
            var informationalVersion = informationalVersionAttribute.InformationalVersion;
            var entryText = Source + " " + informationalVersion + " " + Environment.UserDomainName + "\\" +
                            Environment.UserName + " " + Environment.MachineName + " " + messageToLog;

            _logManager.WriteInfo("Writing to the event log: " + Log + "." + Source + ". message: " + entryText);
            if (!EventLog.SourceExists(Source))
                EventLog.CreateEventSource(Source, Log);
            EventLog.WriteEntry(Source, entryText, entryType);
        }

        /// <summary>
        /// Being static, this lets code without an instance record an error; arg carries extra
        /// detail, such as the portability archive UID that DisplayErrors prints.
        /// </summary>
        internal static void AddHandledModuleError(Module module, Exception exception, string arg = null)
        {
            lock (Locker)
            {
                ErrorCollection.Add(new ModuleError(module, exception, arg));
            }
        }

        /// <summary>
        /// Immutable record of one swallowed error, holding its module tag, its exception and an
        /// optional argument.
        /// </summary>
        private class ModuleError
        {
            public ModuleError(Module module, Exception exception, string arg)
            {
                Module = module;
                Exception = exception;
                Arg = arg;
            }

            public Module Module { get; }

            public Exception Exception { get; }

            public string Arg { get; }
        }
    }
}
