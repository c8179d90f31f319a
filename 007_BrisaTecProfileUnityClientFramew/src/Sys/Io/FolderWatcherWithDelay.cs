using System;
using System.IO;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    /// <summary>
    /// A FolderWatcher whose FolderChanged is raised once the folder has been quiet for the delay:
    /// a burst of writes gives one event.
    /// </summary>
    public class FolderWatcherWithDelay : IDisposable
    {
        private readonly FolderWatcher _folderWatcher;
        private readonly int _delayInMs;
        private readonly ILogManager _logManager;
        private readonly Timer _timer;
        private EventHandler _folderChanged;

        public FolderWatcherWithDelay(string path, string filter, int delayInMs, ILogManager logManager = null)
        {
            _folderWatcher = new FolderWatcher(path, filter);
            _delayInMs = delayInMs;
            _logManager = logManager;
            // The timer is created without a due time, so it does not fire until the first change.
            _timer = new Timer(OnTimer);
        }

        public event EventHandler FolderChanged
        {
            add
            {
                // The inner watcher is subscribed only while at least one handler is attached. The
                // first add subscribes it and the last remove unsubscribes it.
                if (_folderChanged == null)
                    _folderWatcher.FolderChanged += OnFolderChanged;
                _folderChanged += value;
            }
            remove
            {
                _folderChanged -= value;
                if (_folderChanged == null)
                    _folderWatcher.FolderChanged -= OnFolderChanged;
            }
        }

        private void OnFolderChanged(object sender, EventArgs args)
        {
            _logManager?.WriteDebug("folder change seen, raising in " + _delayInMs + " ms unless another comes");
            // Each change restarts the countdown, and the Infinite period makes it fire once.
            // Example: delay 500 and changes at 0, 200 and 400 ms raise one event at 900 ms.
            _timer.Change(_delayInMs, Timeout.Infinite);
        }

        /// <summary>Stops watching and drops a pending event.</summary>
        public void Dispose()
        {
            _folderWatcher.FolderChanged -= OnFolderChanged;
            _folderChanged = null;
            _timer.Dispose();
        }

        private void OnTimer(object state)
        {
            // Raised on a thread-pool thread, not the thread that subscribed.
            _folderChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
