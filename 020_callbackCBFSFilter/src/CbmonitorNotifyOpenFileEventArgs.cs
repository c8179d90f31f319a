using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyOpenFile event of the Cbmonitor class.
  public class CbmonitorNotifyOpenFileEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    internal String _FileName;
    /// Name of the file.
    public String FileName
    {
      get {
        return _FileName;
      }
    }

    /// <summary>
    /// Raw access mask as an int; the request fields mirror the create event.
    /// </summary>
    internal int _DesiredAccess;
    /// The access requested for the file.
    public int DesiredAccess
    {
      get {
        return _DesiredAccess;
      }
    }

    internal int _Attributes;
    /// The file attributes.
    public int Attributes
    {
      get {
        return _Attributes;
      }
    }

    internal int _ShareMode;
    /// The sharing mode for the file.
    public int ShareMode
    {
      get {
        return _ShareMode;
      }
    }

    /// <summary>
    /// Create options kept as raw int flags.
    /// </summary>
    internal int _Options;
    /// The create options for the file.
    public int Options
    {
      get {
        return _Options;
      }
    }

    /// <summary>
    /// Opens carry a disposition too; it is kept separate from Options.
    /// </summary>
    internal int _CreateDisposition;
    /// The create disposition for the file.
    public int CreateDisposition
    {
      get {
        return _CreateDisposition;
      }
    }

    /// <summary>
    /// The operation's status, separate from the handler's ResultCode.
    /// </summary>
    internal int _Status;
    /// The status code of the operation.
    public int Status
    {
      get {
        return _Status;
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

    /// Creates a new instance of CbmonitorNotifyOpenFileEventArgs.
    public CbmonitorNotifyOpenFileEventArgs()
    {
    }
  }
}
