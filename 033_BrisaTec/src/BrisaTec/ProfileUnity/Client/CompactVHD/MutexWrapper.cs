using System;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// The constructor blocks until the named mutex is owned; Dispose releases it. Dispose must
    /// therefore run on the owning thread.
    /// </summary>
    public class MutexWrapper : IDisposable
    {
        private Mutex _mux;
        public MutexWrapper(string name)
        {
            _mux = new Mutex(false, name);
            _mux.WaitOne();
        }
        public void Dispose()
        {
            _mux.ReleaseMutex();
        }
    }
}
