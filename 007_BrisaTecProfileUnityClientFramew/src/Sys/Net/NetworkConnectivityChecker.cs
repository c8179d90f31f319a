using System;
using System.Net;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Net
{
    /// <summary>
    /// Offline means the DNS entry can't be resolved within the timeout. RunIsOfflineTask starts
    /// that check in the background; IsOffline waits for it (or runs it again without the cached
    /// value). Shared by all callers (singleton), so the state is guarded by a lock.
    /// </summary>
    public class NetworkConnectivityChecker : INetworkConnectivityChecker
    {
        private readonly object _lock = new object();
        private readonly ILogManager _logManager;
        private Task<bool> _isOfflineTask;
        private int _timeoutMs;
        private string _dnsEntry;

        public NetworkConnectivityChecker(ILogManager logManager)
        {
            _logManager = logManager;
        }

        public void RunIsOfflineTask(int timeoutMs, string dnsEntry)
        {
            lock (_lock)
            {
                _timeoutMs = timeoutMs;
                _dnsEntry = dnsEntry;
                _isOfflineTask = Task.Run(() => Check(timeoutMs, dnsEntry));
            }
        }

        /// <summary>False (online) when no check was ever started.</summary>
        public bool IsOffline(bool useCachedValue = true)
        {
            Task<bool> task;
            lock (_lock)
            {
                if (_isOfflineTask == null)
                    return false;
                if (!useCachedValue)
                    _isOfflineTask = Task.Run(() => Check(_timeoutMs, _dnsEntry));
                task = _isOfflineTask;
            }
            return task.Result;
        }

        private bool Check(int timeoutMs, string dnsEntry)
        {
            try
            {
                var lookup = Dns.GetHostAddressesAsync(dnsEntry);
                var offline = !lookup.Wait(timeoutMs) || lookup.Result.Length == 0;
                _logManager.WriteDebug("offline check of " + dnsEntry + ": " + (offline ? "offline" : "online"));
                return offline;
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("offline check of " + dnsEntry + " failed: " + (ex.InnerException ?? ex).Message);
                return true;
            }
        }
    }
}
