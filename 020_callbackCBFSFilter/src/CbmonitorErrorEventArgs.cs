using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an Error event of the Cbmonitor class.
  public class CbmonitorErrorEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// Filled by the library before the event is raised; handlers cannot change it.
    /// </summary>
    internal int _ErrorCode;
    /// The error code.
    public int ErrorCode
    {
      get {
        return _ErrorCode;
      }
    }

    /// <summary>
    /// May be null if the library sets no description for the code.
    /// </summary>
    internal String _Description;
    /// The error code description.
    public String Description
    {
      get {
        return _Description;
      }
    }

    /// Creates a new instance of CbmonitorErrorEventArgs.
    public CbmonitorErrorEventArgs()
    {
    }
  }
}
