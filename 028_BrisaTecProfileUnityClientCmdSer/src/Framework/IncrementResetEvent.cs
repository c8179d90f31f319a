using System.Threading;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    /// <summary>
    /// Counts running workers: each Increment is matched by a Set when that worker ends, and
    /// WaitAll waits until none is left running (or the timeout passes).
    /// </summary>
    internal class IncrementResetEvent
    {
        private readonly object _lock = new object();
        private int _count;
        private readonly ManualResetEvent _allDone;

        public IncrementResetEvent(bool initialState)
        {
            _allDone = new ManualResetEvent(initialState);
        }

        public void Increment()
        {
            lock (_lock)
            {
                _count++;
                _allDone.Reset();
            }
        }

        public void Set()
        {
            lock (_lock)
            {
                if (_count > 0) _count--;
                if (_count == 0) _allDone.Set();
            }
        }

        /// <summary>
        /// True when every incremented worker has set, false when the timeout passed first.
        /// </summary>
        public bool WaitAll(int millisecondsTimeout)
        {
            lock (_lock)
            {
                if (_count == 0) return true;
            }

            return _allDone.WaitOne(millisecondsTimeout);
        }
    }
}
