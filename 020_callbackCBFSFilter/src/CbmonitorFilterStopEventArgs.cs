using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an FilterStop event of the Cbmonitor class.
  public class CbmonitorFilterStopEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// Writable so the handler can report a result for the stop notification; zero unless assigned.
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

    /// Creates a new instance of CbmonitorFilterStopEventArgs.
    public CbmonitorFilterStopEventArgs()
    {
    }
  }
}
