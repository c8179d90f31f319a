using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyCloseFile event of the Cbmonitor class.
  public class CbmonitorNotifyCloseFileEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// Filled by the library; handlers can only read it.
    /// </summary>
    internal String _FileName;
    /// Name of the file.
    public String FileName
    {
      get {
        return _FileName;
      }
    }

    /// <summary>
    /// Starts at zero unless the handler assigns it.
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

    /// Creates a new instance of CbmonitorNotifyCloseFileEventArgs.
    public CbmonitorNotifyCloseFileEventArgs()
    {
    }
  }
}
