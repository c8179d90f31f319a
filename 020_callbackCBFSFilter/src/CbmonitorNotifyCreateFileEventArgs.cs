using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyCreateFile event of the Cbmonitor class.
  public class CbmonitorNotifyCreateFileEventArgs : System.EventArgs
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
    /// Raw access mask passed as int; all request fields here are read-only to handlers.
    /// </summary>
    internal int _DesiredAccess;
    /// The access requested for the file.
    public int DesiredAccess
    {
      get {
        return _DesiredAccess;
      }
    }

    /// <summary>
    /// Raw attribute flags as an int, with no enum wrapper.
    /// </summary>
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
    /// Kept apart from Options: the disposition selects what happens if the file exists or not.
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
    /// The operation's status, not the handler's; ResultCode is the handler's value.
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

    /// Creates a new instance of CbmonitorNotifyCreateFileEventArgs.
    public CbmonitorNotifyCreateFileEventArgs()
    {
    }
  }
}
