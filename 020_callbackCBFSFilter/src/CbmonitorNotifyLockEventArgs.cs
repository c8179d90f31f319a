using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyLock event of the Cbmonitor class.
  public class CbmonitorNotifyLockEventArgs : System.EventArgs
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
    /// The locked range runs from Offset for Length bytes; for example Offset 100 and Length 50
    /// cover bytes 100 to 149.
    /// </summary>
    internal long _Offset;
    /// The start of the locked region.
    public long Offset
    {
      get {
        return _Offset;
      }
    }

    internal long _Length;
    /// The length of the locked region.
    public long Length
    {
      get {
        return _Length;
      }
    }

    /// <summary>
    /// The key ties this lock to later unlock-by-key requests.
    /// </summary>
    internal long _Key;
    /// The lock key.
    public long Key
    {
      get {
        return _Key;
      }
    }

    /// <summary>
    /// Describes the request as made; handlers cannot change it.
    /// </summary>
    internal bool _FailImmediately;
    /// Indicates if the lock request should fail immediately if the lock already exists.
    public bool FailImmediately
    {
      get {
        return _FailImmediately;
      }
    }

    /// <summary>
    /// False means a shared lock.
    /// </summary>
    internal bool _ExclusiveLock;
    /// Indicates whether this is an exclusive lock (or shared).
    public bool ExclusiveLock
    {
      get {
        return _ExclusiveLock;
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

    /// Creates a new instance of CbmonitorNotifyLockEventArgs.
    public CbmonitorNotifyLockEventArgs()
    {
    }
  }
}
