using System;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.License.Service.Messaging
{
    /// <summary>
    /// Watches the LicenseServerConnectionString value the standalone install writes under
    /// HKLM\SOFTWARE\Renvetor Labs\ProfileUnity; when it changes, the client takes it and resets
    /// its license servers.
    /// </summary>
    public class MqConnectionRegWatcher : IMqConnectionRegWatcher
    {
        internal const string KeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity";
        internal const string ValueName = "LicenseServerConnectionString";
        internal static int IntervalMs = 60000;

        private readonly IMessageManagerClient _client;
        private readonly IRegistryManager _registryManager;
        private readonly ILogManager _logManager;
        private Timer _timer;

        public MqConnectionRegWatcher(IMessageManagerClient client, IRegistryManager registryManager, ILogManager logManager)
        {
            _client = client;
            _registryManager = registryManager;
            _logManager = logManager;
        }

        public void Watch(int delaySetMs = 0)
        {
            StopWatching();
            // Any earlier timer is disposed first so only one keeps polling. The first check runs
            // after delaySetMs, then every IntervalMs (60000 ms, one minute).
            _timer = new Timer(_ => Check(), null, delaySetMs, IntervalMs);
        }

        public void StopWatching()
        {
            _timer?.Dispose();
            _timer = null;
        }

        internal void Check()
        {
            try
            {
                var value = _registryManager.GetValue(KeyName, ValueName, RegistryView.Default);
                // A missing or blank value keeps the current string. An unchanged one returns
                // early, so polling every minute does not reset the client each time.
                if (string.IsNullOrWhiteSpace(value) || value == _client.LicenseServerConnectionString) return;

                _logManager.WriteInfo("MqConnectionRegWatcher::Check -> license server connection string changed: " + _client.MaskBasicPasswordInURL(value));
                // Set before Reset, so the next check compares against the new value and does not
                // reset again.
                _client.LicenseServerConnectionString = value;
                _client.Reset();
            }
            catch (Exception ex)
            {
                // An unhandled exception in a Timer callback would end the process, so errors are
                // logged and the next tick tries again.
                _logManager.WriteError(ex);
            }
        }
    }
}
