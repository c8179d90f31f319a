using BrisaTec.ProfileUnity.Client.CmdService.Extras;
using BrisaTec.ProfileUnity.Client.CmdService.Extras.AppAttach;
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.CmdService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    /// <summary>
    /// The command service: runs the trigger jobs of the job files on the session events (the
    /// session switch reasons have the numbers of the first nine event types), on IP address
    /// changes, on service start and stop, on an interval while their user is logged on, and on
    /// process starts and ends (ProcessJobService); plus the extras at start, logon and logoff, and
    /// the custom commands that restart the client and container services.
    /// </summary>
    internal class CmdService : ICmdService
    {
        internal const string Name = "ProuNetCmdService";
        internal const string DisplayName = "Renvetor Labs Command Service";
        private const string TokenFileCleanupPrefix = "TokenFileCleanup";

        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IJobManager _jobManager;
        private readonly IUserManager _userManager;
        private readonly ICmdExecutor _cmdExecutor;
        private readonly IIntervalJobService _intervalJobService;
        private readonly IProcessJobService _processJobService;
        private readonly IPcoIpManager _pcoIpManager;
        private readonly INetworkChangeService _networkChangeService;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IClientOptimization _clientOptimization;
        private readonly IMonitorRegUserInit _monitorRegUserInit;
        private readonly IAppStreamPrewarm _appStreamPrewarm;
        private readonly IDetachProfileDisk _detachProfileDisk;
        private readonly IDetachVirtualDisks _detachVirtualDisks;
        private readonly ILogoffShutdown _logoffShutdown;
        private readonly ITokenFileCleanup _tokenFileCleanup;
        private readonly ILastBootTracker _lastBootTracker;
        private readonly IAppAttachIntegration _appAttachIntegration;
        private readonly object _jobsLock = new object();

        public CmdService(ILogManager logManager, ISettingsManager settingsManager, IJobManager jobManager, IUserManager userManager,
            ICmdExecutor cmdExecutor, IIntervalJobService intervalJobService, IProcessJobService processJobService, IPcoIpManager pcoIpManager,
            INetworkChangeService networkChangeService, IProuNetClientService prouNetClientService, IBrisatecContainerService brisatecContainerService,
            IClientOptimization clientOptimization, IMonitorRegUserInit monitorRegUserInit, IAppStreamPrewarm appStreamPrewarm,
            IDetachProfileDisk detachProfileDisk, IDetachVirtualDisks detachVirtualDisks, ILogoffShutdown logoffShutdown,
            ITokenFileCleanup tokenFileCleanup, ILastBootTracker lastBootTracker, IAppAttachIntegration appAttachIntegration)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _jobManager = jobManager;
            _userManager = userManager;
            _cmdExecutor = cmdExecutor;
            _intervalJobService = intervalJobService;
            _processJobService = processJobService;
            _pcoIpManager = pcoIpManager;
            _networkChangeService = networkChangeService;
            _prouNetClientService = prouNetClientService;
            _brisatecContainerService = brisatecContainerService;
            _clientOptimization = clientOptimization;
            _monitorRegUserInit = monitorRegUserInit;
            _appStreamPrewarm = appStreamPrewarm;
            _detachProfileDisk = detachProfileDisk;
            _detachVirtualDisks = detachVirtualDisks;
            _logoffShutdown = logoffShutdown;
            _tokenFileCleanup = tokenFileCleanup;
            _lastBootTracker = lastBootTracker;
            _appAttachIntegration = appAttachIntegration;
        }

        public ServiceRunnerAsWindowsService Service { get; set; }

        public string ServiceName => Name;
        public bool CanStop => true;
        public bool CanPauseAndContinue => false;
        public bool CanShutdown => true;
        public bool CanPreShutdown => true;
        /// <summary>Pre-shutdown may last as long as a profile disk detach (10 minutes).</summary>
        public uint PreShutdownTimeout => 600000;
        public bool AutoLog => true;

        public void OnStart(string[] args)
        {
            _logManager.WriteInfo("CmdService.OnStart begin");
            // The sleep runs on the start thread before users and jobs load, so every later step
            // waits for it, and so does the service control manager.
            if (_settingsManager.ServiceStartupDelayInMs > 0)
            {
                _logManager.WriteDebug($"CmdService.OnStart ServiceStartupDelayInMs={_settingsManager.ServiceStartupDelayInMs}, sleeping");
                Thread.Sleep(_settingsManager.ServiceStartupDelayInMs);
            }

            // Users load before jobs because StartJobs and the ServiceStart loop read the session
            // and user list.
            _userManager.Load();
            _jobManager.Load();
            // Subscribed after Load, so the first load never restarts jobs; only later job-file
            // changes do.
            _jobManager.DataChanged += OnJobsChanged;
            _networkChangeService.NetworkAddressChanged += OnNetworkAddressChanged;
            // Interval jobs, process jobs and the VDI agent start before any ServiceStart job
            // runs.
            StartJobs();

            foreach (var sessionAndUser in _userManager.GetSessionIdsAndUsers())
                RunJobs(EventType.ServiceStart, sessionAndUser.Key, sessionAndUser.Value, false);

            RunExtra("MonitorRegUserInit", () => _monitorRegUserInit.Start());
            RunExtra("ClientOptimization", () => _clientOptimization.Run());
            if (_settingsManager.AppStreamPrewarm) RunExtra("AppStreamPrewarm", () => _appStreamPrewarm.Run());
            if (_settingsManager.RunAppAttachIntegration) RunExtra("AppAttachIntegration", () => _appAttachIntegration.Start());
            // Token files of a former boot are removed once per boot.
            if (!_lastBootTracker.IsUpToDate(TokenFileCleanupPrefix))
            {
                // RunExtra swallows a failure, so the boot is still marked as done and the cleanup
                // waits for the next boot.
                RunExtra("TokenFileCleanup", () => _tokenFileCleanup.Run());
                _lastBootTracker.Set(TokenFileCleanupPrefix);
            }

            _logManager.WriteInfo("CmdService.OnStart end");
        }

        public void OnStop()
        {
            _logManager.WriteInfo("CmdService.OnStop begin");
            foreach (var sessionAndUser in _userManager.GetSessionIdsAndUsers())
                RunJobs(EventType.ServiceStop, sessionAndUser.Key, sessionAndUser.Value, true);

            // Both handlers are removed before StopJobs, so a job-file change during the stop
            // can't start the jobs again.
            _networkChangeService.NetworkAddressChanged -= OnNetworkAddressChanged;
            _jobManager.DataChanged -= OnJobsChanged;
            StopJobs();
            _jobManager.Unload();
            RunExtra("MonitorRegUserInit", () => _monitorRegUserInit.Stop());
            RunExtra("AppStreamPrewarm", () => _appStreamPrewarm.Dispose());
            // Users unload last because every step above still reads the session list.
            _userManager.Unload();
            _logManager.WriteInfo("CmdService.OnStop end");
        }

        public void OnShutdown()
        {
            _logManager.WriteInfo("CmdService.OnShutdown");
            // A shutdown runs the same sequence as a stop.
            OnStop();
        }

        /// <summary>
        /// Holds the shutdown while a profile disk is still being detached, telling the service
        /// control manager that the stop is pending.
        /// </summary>
        public void OnPreShutdown()
        {
            _logManager.WriteInfo("CmdService.OnPreShutdown begin");
            // Without this flag, the detach may keep waiting for user processes to end while the
            // machine shuts down.
            _detachProfileDisk.ForceStopWaitingForProcesses = true;
            // Each checkpoint is reported as stop-pending. If Service is not set, nothing is
            // reported but the wait still happens.
            _detachProfileDisk.WaitForDetachProfileDisk(checkpoint => Service?.SetToStopPending(checkpoint));
            _logManager.WriteInfo("CmdService.OnPreShutdown end");
        }

        public void OnCustomCommand(int command)
        {
            _logManager.WriteInfo($"CmdService.OnCustomCommand {command}");
            // Any number that isn't a CustomCommands value falls to the warning.
            switch ((CustomCommands)command)
            {
                case CustomCommands.RestartContainerService:
                    RestartContainerService();
                    break;
                case CustomCommands.RestartClientAndContainerServices:
                    // The client service stops first and starts again only after the container
                    // service restarts.
                    _prouNetClientService.Stop(30000);
                    RestartContainerService();
                    _prouNetClientService.Start();
                    break;
                default:
                    _logManager.WriteWarning($"CmdService.OnCustomCommand unknown command {command}");
                    break;
            }
        }

        public void OnSessionChange(SessionChangeEventArgs sessionChangeEventArgs)
        {
            var sessionId = sessionChangeEventArgs.SessionId;
            var reason = sessionChangeEventArgs.Reason;
            _logManager.WriteInfo($"CmdService.OnSessionChange session {sessionId} {reason}");
            // The handler returns at once; logon and logoff work can take minutes.
            Task.Run(() =>
            {
                try
                {
                    HandleSessionChange(sessionId, reason);
                }
                catch (Exception ex)
                {
                    _logManager.WriteError($"CmdService.OnSessionChange session {sessionId} {reason} exception");
                    _logManager.WriteError(ex);
                }
            });
        }

        private void HandleSessionChange(int sessionId, SessionSwitchReason reason)
        {
            // This cast holds only while the first EventType values keep the SessionSwitchReason
            // numbers.
            var eventType = (EventType)(int)reason;
            switch (reason)
            {
                case SessionSwitchReason.SessionLogon:
                {
                    var user = _userManager.GetActualUser(sessionId);
                    // The user is stored at logon so logoff and later events can find it after the
                    // session is gone.
                    var sessionData = _userManager.AddUser(sessionId, user);
                    StartIntervalJobs(sessionId, user);
                    // Logon jobs run synchronously, so PostLogin jobs start only after every logon
                    // job has finished.
                    RunJobs(EventType.SessionLogon, sessionId, user, true);
                    RunJobs(EventType.PostLogin, sessionId, user, false);
                    if (_settingsManager.RunAppAttachIntegration) RunExtra("AppAttachIntegration.UserLogin", () => _appAttachIntegration.UserLogin(sessionData));
                    break;
                }
                case SessionSwitchReason.SessionLogoff:
                {
                    // The stored user is used because the session is already ending.
                    var user = _userManager.GetStoredUser(sessionId);
                    var sessionData = _userManager.GetSessionData(sessionId) ?? new SessionData { SessionId = sessionId, User = user };
                    // Interval jobs stop first so none of them runs during logoff.
                    StopIntervalJobs(user);
                    // Logoff jobs finish before any disk is detached.
                    RunJobs(EventType.SessionLogoff, sessionId, user, true);
                    if (_settingsManager.RunAppAttachIntegration) RunExtra("AppAttachIntegration.UserLogoff", () => _appAttachIntegration.UserLogoff(sessionData));
                    RunExtra("DetachVirtualDisks", () => _detachVirtualDisks.Run(sessionId, user, sessionData.UserToken, sessionData.EnvironmentBock));
                    RunExtra("DetachProfileDisk", () => _detachProfileDisk.Run(sessionId, user, sessionData.UserToken, sessionData.EnvironmentBock, _settingsManager.DetachProfileDiskDelay));
                    RunExtra("TokenFileCleanup", () => _tokenFileCleanup.Run(user));
                    // The user is removed only after every step that reads sessionData or user.
                    _userManager.RemoveUser(sessionId);
                    RunExtra("LogoffShutdown", () => _logoffShutdown.Run());
                    break;
                }
                case SessionSwitchReason.RemoteConnect:
                    // When the setting is on, a remote connect also runs the IcaConnect jobs,
                    // after the RemoteConnect jobs.
                    RunSessionJobs(sessionId, eventType, _settingsManager.IcaConnectTriggeredByRemoteConnect ? EventType.IcaConnect : (EventType?)null);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    RunSessionJobs(sessionId, eventType, _settingsManager.IcaConnectTriggerBySessionUnlock ? EventType.IcaConnect : (EventType?)null);
                    break;
                case SessionSwitchReason.RemoteDisconnect:
                    RunSessionJobs(sessionId, eventType, _settingsManager.IcaDisconnectTriggeredByRemoteDisconnect ? EventType.IcaDisconnect : (EventType?)null);
                    break;
                case SessionSwitchReason.SessionLock:
                    RunSessionJobs(sessionId, eventType, _settingsManager.IcaDisconnectTriggeredBySessionLock ? EventType.IcaDisconnect : (EventType?)null);
                    break;
                default:
                    RunSessionJobs(sessionId, eventType, null);
                    break;
            }
        }

        private void RunSessionJobs(int sessionId, EventType eventType, EventType? alsoEventType)
        {
            // Events other than logon use the user stored at logon, so a session that was never
            // stored gets that lookup's result.
            var user = _userManager.GetStoredUser(sessionId);
            RunJobs(eventType, sessionId, user, false);
            if (alsoEventType != null) RunJobs(alsoEventType.Value, sessionId, user, false);
        }

        /// <summary>
        /// Runs the user's trigger jobs of the event in the session, one after another when
        /// synchronous, else each on its own worker.
        /// </summary>
        private void RunJobs(EventType eventType, int sessionId, string user, bool synchronous)
        {
            // Only the user's jobs for this event run; an empty list runs nothing.
            var jobs = _jobManager.GetJobs(eventType, JobType.Trigger, user);
            _logManager.WriteInfo($"CmdService.RunJobs {eventType} session {sessionId} user:{user} {jobs.Count} job(s)");
            foreach (var job in jobs)
            {
                // Each job gets its own ExecutionData, so executions never share one.
                var executionData = new ExecutionData { SessionId = sessionId };
                if (synchronous) _cmdExecutor.ExecuteSynchronous(job, executionData);
                else _cmdExecutor.ExecuteAsynchronous(job, executionData);
            }
        }

        private void StartIntervalJobs(int sessionId, string user)
        {
            foreach (var job in _jobManager.GetJobs(EventType.Interval, JobType.Trigger, user))
                _intervalJobService.Start(job, new ExecutionData { SessionId = sessionId });
        }

        private void StopIntervalJobs(string user)
        {
            // The timers to stop are looked up from the current job list.
            foreach (var job in _jobManager.GetJobs(EventType.Interval, JobType.Trigger, user))
                _intervalJobService.Stop(job);
        }

        private void StartJobs()
        {
            // The lock keeps a stop and a start, from OnJobsChanged and from the service stop,
            // from interleaving.
            lock (_jobsLock)
            {
                foreach (var sessionAndUser in _userManager.GetSessionIdsAndUsers())
                    StartIntervalJobs(sessionAndUser.Key, sessionAndUser.Value);
                RunExtra("ProcessJobService.Start", () => _processJobService.Start());
                RunExtra("PcoIpManager.Load", () => _pcoIpManager.Load());
            }
        }

        private void StopJobs()
        {
            lock (_jobsLock)
            {
                _intervalJobService.Stop();
                RunExtra("ProcessJobService.Stop", () => _processJobService.Stop());
                RunExtra("PcoIpManager.Unload", () => _pcoIpManager.Unload());
            }
        }

        /// <summary>
        /// The job files changed: the interval, process and VDI agent jobs start over from the new list.
        /// </summary>
        private void OnJobsChanged(object sender, EventArgs e)
        {
            _logManager.WriteInfo("CmdService.OnJobsChanged restarting jobs");
            StopJobs();
            StartJobs();
        }

        private void OnNetworkAddressChanged(object sender, NetworkAddressChangedEventArgs e)
        {
            _logManager.WriteInfo("CmdService.OnNetworkAddressChanged " + string.Join("; ", e.Changes.Select(x => x.ToString())));
            foreach (var sessionAndUser in _userManager.GetSessionIdsAndUsers())
                RunJobs(EventType.IpAddressChange, sessionAndUser.Key, sessionAndUser.Value, false);
        }

        private void RestartContainerService()
        {
            _brisatecContainerService.Stop();
            _brisatecContainerService.Start();
        }

        /// <summary>
        /// Failures are logged and swallowed, so one failing extra never skips the steps after it.
        /// </summary>
        private void RunExtra(string name, Action extra)
        {
            try
            {
                extra();
            }
            catch (Exception ex)
            {
                _logManager.WriteError($"CmdService {name} exception: {ex.Message}");
                _logManager.WriteError(ex);
            }
        }
    }
}
