/*
 * Starts a separate splash process and sends it progress text over a per-user named pipe. The
 * constructor calls RunAsync right away, which launches the splash only when the Splash switch is
 * set, Silent is off and no process of that name is already running. Send sends
 * "ini|||message|||progress" only during logon or logoff. Pipe failures are logged, not rethrown.
 * Kill ends matching splash processes in the current session only.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client
{
    internal class SplashClient : ISplashClient
    {
        /// <summary>
        /// The pipe connect timeout in milliseconds, used by Send.
        /// </summary>
        private const int ConnectTimeout = 1000;

        /// <summary>
        /// A process name without an extension, as Process.GetProcessesByName expects.
        /// </summary>
        private const string Exe = "BrisaTec.ProfileUnity.Client.Splash";

        private readonly ILogManager       _logManager;
        private readonly ISettingsManager  _settingsManager;
        private readonly ISplashExeCommand _splashExeCommand;

        // ReSharper disable once TooManyDependencies
        public SplashClient(ILogManager                   logManager,
                            ISettingsManager              settingsManager,
                            ICommandLineManager           commandLineManager,
                            IAppPaths                     appPaths,
                            ISplashExeCommand             splashExeCommand)
        {
            _logManager = logManager;
            _settingsManager  = settingsManager;
            _splashExeCommand = splashExeCommand;

            // Constructing the client is enough to launch the splash when the settings allow it.
            RunAsync();
        }

        [Log]
        public virtual void RunAsync()
        {
            // Exit if the /Splash switch is not passed
            if(!_settingsManager.Splash)
            {
                _logManager.WriteDebug($"{nameof(SplashClient)}.{nameof(RunAsync)} {nameof(_settingsManager.Splash)} == false, done");
                return;
            }

            // Exit if silence mode is enabled
            if(_settingsManager.Silent)
            {
                _logManager.WriteDebug($"{nameof(SplashClient)}.{nameof(RunAsync)} {nameof(_settingsManager.Silent)} == true, done");
                return;
            }

            // if there is already a splash, skip
            if(Process.GetProcessesByName(Exe).Length > 0)
            {
                _logManager.WriteDebug($"{nameof(SplashClient)}.{nameof(RunAsync)} splash has already been launched, done");
                return;
            }

            _splashExeCommand.RunAsync();
        }

        [Log]
        public virtual void Kill()
        {
            if(!_settingsManager.Splash)
            {
                _logManager.WriteDebug($"{nameof(SplashClient)}.{nameof(Kill)} {nameof(_settingsManager.Splash)} == false, done");

                return;
            }

            Thread.Sleep(10);

            // This holds the current session id, not a process id, and the filter below uses it so
            // that only splashes in this session are killed.
            var currentProcessId = Process.GetCurrentProcess().SessionId;

            foreach(var process in Process.GetProcessesByName(Exe).Where(x => x.SessionId == currentProcessId))
            {
                _logManager?.WriteDebug($"{nameof(SplashClient)}.{nameof(Kill)} killing process '{process.Id}'");

                // A failure to kill one process is logged as a warning and the loop goes on to the
                // next one.
                try
                {
                    process.Kill();
                }
                catch(Exception ex)
                {
                    _logManager.WriteWarning(
                                             $"{nameof(SplashClient)}.{nameof(Kill)} unable to kill process '{process.Id}' {nameof(process.SessionId)} '{process.SessionId}' CurrentProcess{nameof(process.SessionId)} '{currentProcessId}' '{ex.GetType().Name}' '{ex.Message}'");
                }
            }
        }

        /// <summary>
        /// Send status messages to the splash process.
        /// </summary>
        [Log]
        public virtual void Send(string message, int progress, string iniFileName)
        {
            // Exit if the /Splash switch is not passed
            if(!_settingsManager.Splash)
            {
                _logManager.WriteDebug($"{nameof(SplashClient)}.{nameof(Send)} {nameof(_settingsManager.Splash)} == false, done");
                return;
            }

            // Exit if silence mode is enabled
            if(_settingsManager.Silent)
            {
                _logManager.WriteDebug($"{nameof(SplashClient)}.{nameof(Send)} {nameof(_settingsManager.Silent)} == true, done");
                return;
            }

            // Don't allow a display of info when it's evident that there is no display present.
            if(!_settingsManager.IsLogon && !_settingsManager.IsLogoff)
            {
                _logManager.WriteDebug($"{nameof(SplashClient)}.{nameof(Send)} is not a logon or logoff, done");
                return;
            }

            // Example: a null ini name, message "Loading" and progress 40 give "no
            // ini|||Loading|||40".
            AsyncSend($"{iniFileName ?? "no ini"}{MessageDelimiter}{message}{MessageDelimiter}{progress}", ConnectTimeout);
        }

        protected virtual void AsyncSend(string message, int timeOut = 1000)
        {
            _logManager.WriteDebug("message : " + message);
            // The pipe name includes the user SID, so each user's client reaches only that user's
            // splash server.
            // Mono has no WindowsIdentity.User (it throws); there the user name stands in for the
            // SID, as in the splash's own pipe name.
            var name = "Splash-" + (Type.GetType("Mono.Runtime") == null ? WindowsIdentity.GetCurrent().User.ToString() : WindowsIdentity.GetCurrent().Name);
            try
            {
                using(var pipeClient = new NamedPipeClientStream(".", name, PipeDirection.Out, PipeOptions.Asynchronous))
                {
                    // Connect throws a TimeoutException if no server accepts within timeOut
                    // milliseconds; the catch below logs it.
                    pipeClient.Connect(timeOut);
                    var data = Encoding.UTF8.GetBytes(message);
                    Thread.Sleep(10);
                    // Waiting on the task makes the write synchronous. Wait wraps failures in an
                    // AggregateException, which is why the inner exception is logged as well.
                    pipeClient.WriteAsync(data,
                                          0,
                                          data.Length).Wait();
                    // The flush completes before the using block disposes the pipe, so the data is
                    // not lost when it closes.
                    pipeClient.FlushAsync().Wait();
                }
            }
            catch(Exception e)
            {
                // Nothing is rethrown, so a missing or busy splash server never stops the caller.
                _logManager.WriteError("SplashClient.AsyncSend error " + e.GetType().Name + " " + e.Message + " " + e.Source + " " + e.StackTrace);

                if(e.InnerException != null)
                {
                    var inner = e.InnerException;

                    _logManager.WriteError($"{nameof(SplashClient)}.{nameof(AsyncSend)} inner error " + inner.GetType().Name + " " + inner.Message + " " + inner.Source + " " + inner.StackTrace);
                }
            }
        }

        /// <summary>
        /// This separator splits the three fields of each message sent to the splash.
        /// </summary>
        private const string MessageDelimiter = "|||";
    }
}
