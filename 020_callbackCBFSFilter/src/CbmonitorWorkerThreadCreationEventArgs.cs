using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an WorkerThreadCreation event of the Cbmonitor class.
  public class CbmonitorWorkerThreadCreationEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// The only value this event carries; writable so the handler can report a result, zero unless
    /// assigned.
    /// </summary>
    internal int _ResultCode;
    /// The result code set by the event handler.
    public int ResultCode
    {
      get {
        return _ResultCode;
      }
      set {
        _ResultCode = value;
      }
    }

    /// Creates a new instance of CbmonitorWorkerThreadCreationEventArgs.
    public CbmonitorWorkerThreadCreationEventArgs()
    {
    }
  }
}
