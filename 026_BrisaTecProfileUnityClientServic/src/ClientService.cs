/*
 * Runs the client side of a Windows service. On start it first cleans up folders, then sets up two
 * config-file watchers that re-read settings and the log level, and then launches the client
 * executable on a background task once a registry ini path appears. OnStart returns before the
 * launch finishes, so the settle delay and the ini polling never hold up the service start. OnStop
 * sends the client command again with a different flag set, and the other lifecycle hooks do
 * nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Service.Framework;

namespace BrisaTec.ProfileUnity.Client.Service
{
    /// <summary>
    /// Bound as a singleton in the container, and both runners call into it only through IService.
    /// </summary>
    internal class ClientService : IClientService, IService
    {
        internal const string Name = "ProuNetClientService";
        internal const string DisplayName = "Renvetor Labs Client Service";

        private readonly IClientExeCommand _clientExeCommand;
        private readonly ILogManager _logManager;
        private readonly IRegistryConfigurationManager _registryConfigurationManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IFlexAppDirManager _flexAppDirManager;
        /// <summary>
        /// Both watchers are kept in fields, so they stay referenced for the life of the service
        /// instance.
        /// </summary>
        private FolderWatcherWithDelay _folderWatcher1;
        private FolderWatcherWithDelay _folderWatcher2;

        public ClientService(IClientExeCommand clientExeCommand, ITriggerExeCommand triggerExeCommand, ILogManager logManager, ISettingsManager settingsManager, IRegistryConfigurationManager registryConfigurationManager, IFlexAppDirManager flexAppDirManager)
        {
            _clientExeCommand = clientExeCommand;
            _logManager = logManager;
            _settingsManager = settingsManager;
            _registryConfigurationManager = registryConfigurationManager;
            _flexAppDirManager = flexAppDirManager;
        }

        #region IService Members

        public string ServiceName => Name;

        public bool CanStop => true;

        public bool CanPauseAndContinue => false;

        public bool AutoLog => true;

        [Log]
        public virtual void OnStart(string[] args)
        {
            // sometimes, for some reason, info and debug log files are not being generated starting in Service; for now, always run with fatal log level
            _logManager.WriteFatal("Client.Service.OnStart (not fatal)");

            // OnStart runs its steps in order on the calling thread, so this cleanup is finished
            // before either watcher is created and before the launch task starts.
            CleanupFlexAppDiaFolder();

            _folderWatcher1 = LogLevelWatcher.UpdateLogLevelOnConfigFileChange("BrisaTec.ProfileUnity.Client.Service.exe.config", _logManager, 100, () => Properties.Settings.Default.Reload(), () => Properties.Settings.Default.LogLevel);
            // This watcher applies the common config file onto the settings again, the same step
            // Main runs at startup, and then reads the log level back from the settings.
            _folderWatcher2 = LogLevelWatcher.UpdateLogLevelOnConfigFileChange("BrisaTec.ProfileUnity.Client.Common.config", _logManager, 100, () =>
            {
                new Common.Config.ConfigFileManager(null).Update(Properties.Settings.Default);
            }, () => Properties.Settings.Default.LogLevel);

            _logManager.WriteDebug("pre client.exe task");
            // The launch runs on a thread-pool task so OnStart can return while it sleeps and
            // polls; with the default settings, the wait alone is a minute before polling even
            // begins.
            Task.Run(() => { LaunchClientExe(); });
            _logManager.WriteDebug("post client.exe task");
        }

        [Log]
        public virtual void OnStop()
        {
            // This is the same command as the launch in LaunchClientExe except that the first,
            // second and ninth flags are false, and it runs synchronously on the stop thread.
            _clientExeCommand.Run(false, false, true, null, true, true, true, false, false, false);
        }

        [Log]
        public virtual void OnPreShutdown()
        {
            // nothing to do here at the moment
        }

        [Log]
        public virtual void OnShutdown()
        {
            // nothing to do here at the moment
        }

        public void OnSessionChange(SessionChangeEventArgs sessionChangeEventArgs)
        {
        }

        #endregion

        #region Methods

        [Log]
        protected virtual void CleanupFlexAppDiaFolder()
        {
            _flexAppDirManager.CleanupOld();

            _flexAppDirManager.CleanupMount();
        }

        [Log]
        protected virtual void LaunchClientExe()
        {
            // A delay of zero or less skips the settle wait; the default setting is 60000 ms.
            if (_settingsManager.DelayClientExeMs > 0)
            {
                _logManager.WriteDebug(string.Format("DelayClientExeMs : {0}, sleeping", _settingsManager.DelayClientExeMs));
                Thread.Sleep(_settingsManager.DelayClientExeMs);
                _logManager.WriteDebug("done sleeping");
            }

            var iniWaitInMs = _settingsManager.IniWaitInMs;
            var iniMaxWaits = _settingsManager.IniMaxWaits;

            // The registry is checked before each wait. With the defaults IniMaxWaits 120 and
            // IniWaitInMs 6000, the path is read up to 121 times with 120 sleeps, about 12
            // minutes, before giving up. An IniMaxWaits of 0 or less gives up after one failed
            // read without sleeping.
            for (var i = 0; true; i++)
            {
                // The configuration is fetched again on each pass, so a value written while the
                // loop waits is picked up.
                var hklmIniPath = _registryConfigurationManager.GetRegistryConfiguration().HklmIniPath;
                if (!string.IsNullOrEmpty(hklmIniPath))
                {
                    _logManager.WriteDebug("found ini path, continuing");
                    break;
                }

                if (i >= iniMaxWaits)
                {
                    _logManager.WriteDebug(string.Format("exceeded max waits ({0}), giving up on finding ini path, will not run client", iniMaxWaits));
                    // Returning here means the client is not launched for this service run, and no
                    // error is raised.
                    return;
                }

                _logManager.WriteDebug(string.Format("ini path was null or empty, waiting ({0})", iniWaitInMs));
                Thread.Sleep(iniWaitInMs);
            }
            
            _logManager.WriteDebug("launching client.exe");

            _clientExeCommand.Run(true, true, true, null, true, true, true, false, true, false);
            _logManager.WriteDebug("launched client.exe");
        }

        #endregion
    }
}
