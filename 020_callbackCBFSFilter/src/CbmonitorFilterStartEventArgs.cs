using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an FilterStart event of the Cbmonitor class.
  public class CbmonitorFilterStartEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// Writable so the handler can report a result for the start notification; zero unless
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

    /// Creates a new instance of CbmonitorFilterStartEventArgs.
    public CbmonitorFilterStartEventArgs()
    {
    }
  }
}
