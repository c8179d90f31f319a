using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyCanFileBeDeleted event of the Cbmonitor class.
  public class CbmonitorNotifyCanFileBeDeletedEventArgs : System.EventArgs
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
    /// Read-only to handlers: this event reports the decision and cannot change it.
    /// </summary>
    internal bool _CanDelete;
    /// Whether the file can be deleted.
    public bool CanDelete
    {
      get {
        return _CanDelete;
      }
    }

    /// <summary>
    /// The operation's own status, separate from ResultCode, which belongs to the handler.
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

    /// Creates a new instance of CbmonitorNotifyCanFileBeDeletedEventArgs.
    public CbmonitorNotifyCanFileBeDeletedEventArgs()
    {
    }
  }
}
