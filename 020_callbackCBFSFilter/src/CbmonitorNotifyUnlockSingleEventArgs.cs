using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyUnlockSingle event of the Cbmonitor class.
  public class CbmonitorNotifyUnlockSingleEventArgs : System.EventArgs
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
    /// The range runs from Offset for Length bytes; for example Offset 0 and Length 10 cover bytes
    /// 0 to 9.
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
    /// The number of bytes in the region being unlocked.
    public long Length
    {
      get {
        return _Length;
      }
    }

    /// <summary>
    /// Matches the Key of the lock being released.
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

    /// Creates a new instance of CbmonitorNotifyUnlockSingleEventArgs.
    public CbmonitorNotifyUnlockSingleEventArgs()
    {
    }
  }
}
